using System;

namespace SoldeTor.Softphone.Core
{
    /// <summary>
    /// Destination for log output; Enabled shows whether writing is switched on.
    /// </summary>
    public interface ILogSoftphoneOutput
    {
        bool Enabled { get; }

        void Write(string description, string logLevel);

        /// <summary>
        /// Write the Exception information with ErrorLevel Log.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="ex"></param>
        /// <param name="logLevel"></param>
        void Error(string description, Exception ex, string logLevel);
    }
}
