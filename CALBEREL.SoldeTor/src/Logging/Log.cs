using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.DataBase.Logging;

namespace CALBEREL.SoldeTor.Logging
{
    using System;

    /// <summary>
    /// Base for log writers. Both Write overloads swallow every exception, so logging never fails
    /// the caller.
    /// </summary>
    public class Log
    {
        public event Action Changed;

        /// <summary>
        /// Blank descriptions are dropped. All trailing dots are trimmed and exactly one is added,
        /// so "Saved..." is stored as "Saved.".
        /// </summary>
        protected void Write(LogSources logSource, string description, string logLevel = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(description))
                {
                    return;
                }

                // convention: sentence with trailing dot
                description = description.Trim().TrimEnd('.') + '.';

                this.InsertLogItem(logSource, description, logLevel);
            }
            catch
            {
            }
        }

        protected void Write(LogSources logSource, string description, Exception exception, string logLevel = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(description))
                {
                    return;
                }

                if (!App.Running && exception is OperationCanceledException)
                {
                    // check skipping this exception here (instead of the many places where exceptions are created) to decouple specific ex-logic form common code (e.g. in case it will not get canceled)
                    return;
                }

                // convention: sentence with trailing dot
                description = description.Trim().TrimEnd('.').Replace("{", "{{").Replace("}", "}}");   // replace '{' and '}' -> because of String.format()-usage
                // The stored text has the form "Send failed. Exception = [...]." with one dot
                // before the exception part.
                description += ". Exception = [" + exception.Format(true) + "].";

                this.InsertLogItem(logSource, description, logLevel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both Write overloads funnel through here into the logging database.
        /// </summary>
        private void InsertLogItem(LogSources logSource, string description, string logLevel)
        {
            DataBase.Logging.Logging.Instance.InsertLogItem(logSource, description, logLevel);
        }
    }
}
