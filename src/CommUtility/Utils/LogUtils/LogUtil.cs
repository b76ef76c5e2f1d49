/*
 * A static facade that passes Error, Debug, Warn, Fatal and Info calls, each with an exception or
 * a text overload, to one shared ILog, tagged with the caller's Type. Until Log is assigned, every
 * call does nothing, so code can log before setup without checking for a logger.
 */
using System;

namespace CommUtility.Utils.LogUtils
{
    /// <summary>
    /// 日志记录组件
    /// </summary>
    public class LogUtil
    {
        private static ILog log;
        public static ILog Log
        {
            get { return LogUtil.log; }
            // Only the first non-null assignment takes effect. Later sets are ignored, so the
            // logger cannot be replaced once set, and assigning null leaves it unset.
            set { if (LogUtil.log == null) LogUtil.log = value; }
        }

        public static void Error(Type t, Exception ex)
        {
            // This guard, repeated in each method, skips the call while no logger has been
            // assigned.
            if (LogUtil.log != null)
                LogUtil.log.Error(t, ex);
        }
        public static void Error(Type t, String msg)
        {
            if (LogUtil.log != null)
                LogUtil.log.Error(t, msg);
        }
        public static void Debug(Type t, Exception ex)
        {
            if (LogUtil.log != null)
                LogUtil.log.Debug(t, ex);
        }
        public static void Debug(Type t, String msg)
        {
            if (LogUtil.log != null)
                LogUtil.log.Debug(t, msg);
        }
        public static void Warn(Type t, Exception ex)
        {
            if (LogUtil.log != null)
                LogUtil.log.Warn(t, ex);
        }
        public static void Warn(Type t, String msg)
        {
            if (LogUtil.log != null)
                LogUtil.log.Warn(t, msg);
        }
        public static void Fatal(Type t, Exception ex)
        {
            if (LogUtil.log != null)
                LogUtil.log.Fatal(t, ex);
        }
        public static void Fatal(Type t, String msg)
        {
            if (LogUtil.log != null)
                LogUtil.log.Fatal(t, msg);
        }
        public static void Info(Type t, Exception ex)
        {
            if (LogUtil.log != null)
                LogUtil.log.Info(t, ex);
        }
        public static void Info(Type t, String msg)
        {
            if (LogUtil.log != null)
                LogUtil.log.Info(t, msg);
        }
    }
}
