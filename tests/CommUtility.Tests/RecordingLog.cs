/*
 * Collects every LogUtil call of the test run as text, so tests can assert on what was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommUtility.Utils.LogUtils;

namespace CommUtility.Tests
{
    /// <summary>
    /// The one ILog of the test process: LogUtil.Log takes only its first value, so every test
    /// class reads the entries of this logger.
    /// </summary>
    public class RecordingLog : ILog
    {
        /// <summary>
        /// Static field initialisers run before the static constructor body, so Instance already
        /// exists when it is handed to LogUtil.Log. The first use of RecordingLog installs it.
        /// </summary>
        public static readonly RecordingLog Instance = new RecordingLog();

        static RecordingLog()
        {
            LogUtil.Log = Instance;
        }

        private readonly List<string> entries = new List<string>();

        /// <summary>
        /// Entries as "Level|Type|message".
        /// </summary>
        public List<string> Entries
        {
            // Returns a copy taken under the lock, so a test can search it while other tests keep
            // logging.
            get { lock (entries) { return entries.ToList(); } }
        }

        private void Add(string level, Type t, string msg)
        {
            lock (entries) { entries.Add(level + "|" + t.Name + "|" + msg); }
        }

        /// <summary>
        /// The exception overloads record only ex.Message, so a test that logs an exception matches
        /// on its message text.
        /// </summary>
        public void Error(Type t, Exception ex) { Add("Error", t, ex.Message); }
        public void Error(Type t, String msg) { Add("Error", t, msg); }
        public void Debug(Type t, Exception ex) { Add("Debug", t, ex.Message); }
        public void Debug(Type t, String msg) { Add("Debug", t, msg); }
        public void Warn(Type t, Exception ex) { Add("Warn", t, ex.Message); }
        public void Warn(Type t, String msg) { Add("Warn", t, msg); }
        public void Fatal(Type t, Exception ex) { Add("Fatal", t, ex.Message); }
        public void Fatal(Type t, String msg) { Add("Fatal", t, msg); }
        public void Info(Type t, Exception ex) { Add("Info", t, ex.Message); }
        public void Info(Type t, String msg) { Add("Info", t, msg); }
    }
}
