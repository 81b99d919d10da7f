/*
 * Collects formatted log lines in memory under string keys through one shared instance.
 * AddLogEntry stamps each line with the UTC time and the caller's member name and line number,
 * then appends it to that key's buffer. GetLogEntries returns a key's accumulated text and removes
 * the key, so each entry is read at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace CALBEREL.SoldeTor.Base
{
    public class LogEntriesCollector
    {
        private static LogEntriesCollector _instance;
        private readonly ConcurrentDictionary<String, StringBuilder> _logs;

        public static String AppStarting_Collection_Key = "";
        public static String SoftPhone_Collection_Key = "SoftPhone";

        public static LogEntriesCollector Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogEntriesCollector();
                }

                return _instance;
            }
        }

        private LogEntriesCollector()
        {
            _logs = new ConcurrentDictionary<string, StringBuilder>();
        }

        /// <summary>
        /// When the caller omits them, the CallerMemberName and CallerLineNumber attributes fill
        /// the last two arguments from the call site.
        /// </summary>
        public void AddLogEntry(string key, string logEntry = "", [CallerMemberName] String callerMemberName = "", [CallerLineNumber] Int32 callerLineNumber = 0)
        {
            try
            {
                // A null or empty key stores nothing.
                if (String.IsNullOrEmpty(key))
                {
                    return;
                }

                string lineEntry = String.Format("{0} - Line:{1}\tMethode:{2} {3}{4}",
                    DateTime.UtcNow.ToString("HH:mm:ss.fff"), callerLineNumber, callerMemberName, String.IsNullOrEmpty(logEntry) ? "" : "=>" + logEntry, System.Environment.NewLine);

                // The first entry for a key creates its builder, and later entries append to that
                // same builder.
                _logs.AddOrUpdate(key, new StringBuilder(lineEntry),
                    (string k, StringBuilder a) =>
                    {
                        return a.Append(lineEntry);
                    });
            }
            catch { }
        }

        public string GetLogEntries(string key)
        {
            try
            {
                if (String.IsNullOrEmpty(key))
                {
                    return String.Empty;
                }

                StringBuilder entries;
                // Removing the key means a second call returns an empty string until new entries
                // arrive.
                if (_logs.TryRemove(key, out entries))
                {
                    return entries.ToString();
                }
            }
            catch { }
            return String.Empty;
        }
    }
}
