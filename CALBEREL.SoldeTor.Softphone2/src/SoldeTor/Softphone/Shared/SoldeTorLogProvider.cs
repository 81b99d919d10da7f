/*
 * Routes IceLink log events into the softphone's logger. Null events, events below the configured
 * level and empty messages are dropped. Messages matching a filter pattern go through a
 * per-pattern LogInfo that may rewrite or suppress them. The rest are logged as error, warning or
 * info by severity. One LogInfo is kept per pattern in a concurrent dictionary, so filter state
 * persists across events and threads.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using FM.IceLink;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Shared
{
    /// <summary>
    /// IceLink log provider
    /// </summary>
    public class SoldeTorLogProvider : LogProvider
    {
        private readonly ConcurrentDictionary<Regex, LogInfo> _filterInfo =
            new ConcurrentDictionary<Regex, LogInfo>();

        private LogLevel logLevel;

        /// <summary>
        /// Patterns are tried in order, and the first match picks the LogInfo used for that event.
        /// </summary>
        private static readonly Regex[] FilterMatch =
        {
            new Regex("AudioUnitSink buffer overrun")
        };

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="logLevel"></param>
        public SoldeTorLogProvider(LogLevel logLevel)
        {
            this.logLevel = logLevel;
            Level = logLevel;
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="logEvent"></param>
        public void Log(LogEvent logEvent)
        {
            // Lets callers push an event straight through the same level check and filtering as
            // the library's own calls.
            DoLog(logEvent);
        }

        /// <summary>
        /// Do Log
        /// </summary>
        /// <param name="logEvent"></param>
        protected override void DoLog(LogEvent logEvent)
        {
            if (logEvent == null || logEvent.LogLevel < logLevel || FilterLog(logEvent))
            {
                return;
            }

            // Levels from Error upward carry the event's exception; Warn up to Error become
            // warnings; anything lower that passed the threshold becomes info.
            if (logEvent.LogLevel >= LogLevel.Error)
            {
                LogSoftphone.Instance.Error2(logEvent.Exception, $"IceLink.{logEvent.Tag}:{logEvent.Message}");
            }
            else if (logEvent.LogLevel >= LogLevel.Warn)
            {
                LogSoftphone.Instance.Warn2($"IceLink.{logEvent.Tag}:{logEvent.Message}");
            }
            else
            {
                LogSoftphone.Instance.Info2($"IceLink.{logEvent.Tag}:{logEvent.Message}");
            }
        }

        private bool FilterLog(LogEvent logEvent)
        {
            if (string.IsNullOrEmpty(logEvent.Message))
            {
                return true;
            }

            var m = FilterMatch
                .FirstOrDefault(r => r.IsMatch(logEvent.Message));

            if (m == null)
            {
                return false;
            }

            // Filter may replace the message through the ref argument, and the result is written
            // back to the event before it is logged.
            var message = logEvent.Message;
            // GetOrAdd may build a spare LogInfo when threads race, but only one is kept per
            // pattern.
            var filtered = _filterInfo
                .GetOrAdd(m, r => new LogInfo())
                .Filter(logEvent.Timestamp, ref message);
            logEvent.Message = message;
            return filtered;
        }
    }
}
