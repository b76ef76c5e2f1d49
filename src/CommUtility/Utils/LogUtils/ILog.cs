/*
 * Declares the five logging levels a caller must supply, each taking the reporting Type together
 * with either an exception or a message.
 */
using System;

namespace CommUtility.Utils.LogUtils
{
    /// <summary>
    /// 日志记录接口：由调用方实现，并通过 LogUtil.Log 传入
    /// </summary>
    public interface ILog
    {
        void Error(Type t, Exception ex);
        void Error(Type t, String msg);
        void Debug(Type t, Exception ex);
        void Debug(Type t, String msg);
        void Warn(Type t, Exception ex);
        void Warn(Type t, String msg);
        void Fatal(Type t, Exception ex);
        void Fatal(Type t, String msg);
        void Info(Type t, Exception ex);
        void Info(Type t, String msg);
    }
}
