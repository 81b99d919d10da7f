// Stand-in for the WebRTC media library's logging (FM.IceLink, FM), written from the app's calls.
using System;
using System.Collections.Generic;

namespace FM.IceLink
{
    public enum LogLevel
    {
        Verbose = 0,
        Info = 2,
        Warn = 3,
        Error = 4
    }

    public class LogEvent
    {
        internal LogEvent(LogLevel logLevel, string tag, string message, Exception exception)
        {
            LogLevel = logLevel;
            Tag = tag;
            Message = message;
            Exception = exception;
            Timestamp = DateTime.UtcNow;
        }

        public LogLevel LogLevel { get; }
        public string Tag { get; }
        public string Message { get; set; }
        public Exception Exception { get; }
        public DateTime Timestamp { get; }
    }

    /// <summary>
    /// Receives the library's log events at or above its Level.
    /// </summary>
    public abstract class LogProvider
    {
        public LogLevel Level { get; set; } = LogLevel.Info;

        protected abstract void DoLog(LogEvent logEvent);

        internal void Write(LogEvent logEvent)
        {
            if (logEvent.LogLevel >= Level)
            {
                DoLog(logEvent);
            }
        }
    }

    public interface ILog
    {
        bool IsVerboseEnabled { get; }
        void Verbose(string scope, string message);
    }

    /// <summary>
    /// The library's log: events go to every registered provider.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static readonly List<LogProvider> _providers = new List<LogProvider>();

        public static LogLevel DefaultLogLevel { get; set; } = LogLevel.Info;

        public static void RegisterProvider(LogProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            lock (_lock)
            {
                _providers.Add(provider);
            }
        }

        public static ILog GetLogger(Type type)
        {
            return new Logger(type?.Name ?? "IceLink");
        }

        public static void Info(string message) => Write(LogLevel.Info, "IceLink", message, null);
        public static void Warn(string message) => Write(LogLevel.Warn, "IceLink", message, null);
        public static void Error(string message) => Write(LogLevel.Error, "IceLink", message, null);
        public static void Error(string message, Exception exception) => Write(LogLevel.Error, "IceLink", message, exception);

        internal static void Write(LogLevel level, string tag, string message, Exception exception)
        {
            if (level < DefaultLogLevel)
            {
                return;
            }
            LogProvider[] providers;
            lock (_lock)
            {
                providers = _providers.ToArray();
            }
            foreach (var provider in providers)
            {
                try
                {
                    provider.Write(new LogEvent(level, tag, message, exception));
                }
                catch
                {
                    // A failing provider must not break the caller that logged.
                }
            }
        }

        private class Logger : ILog
        {
            private readonly string _tag;

            public Logger(string tag)
            {
                _tag = tag;
            }

            public bool IsVerboseEnabled => DefaultLogLevel <= LogLevel.Verbose;

            public void Verbose(string scope, string message) => Write(LogLevel.Verbose, $"{_tag}[{scope}]", message, null);
        }
    }
}

namespace FM
{
    /// <summary>
    /// The vendor's top-level log; it writes into the same providers as FM.IceLink.Log.
    /// </summary>
    public static class Log
    {
        public static void Info(string message) => FM.IceLink.Log.Info(message);
    }
}
