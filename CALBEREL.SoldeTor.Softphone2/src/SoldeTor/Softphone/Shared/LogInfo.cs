using System;

namespace SoldeTor.Softphone.Shared
{
    /// <summary>
    /// Throttling state of one filtered log pattern: a message is written at most once per interval,
    /// the repeats in between are counted and dropped, and the next written message tells how many
    /// were dropped.
    /// </summary>
    internal class LogInfo
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

        private readonly object _lock = new object();
        private DateTime? _lastWritten;
        private int _suppressed;

        /// <summary>
        /// Returns true when the message is to be dropped; a kept message may get the count of the
        /// dropped ones appended.
        /// </summary>
        public bool Filter(DateTime timestamp, ref string message)
        {
            lock (_lock)
            {
                if (_lastWritten.HasValue && timestamp - _lastWritten.Value < Interval)
                {
                    _suppressed++;
                    return true;
                }

                if (_suppressed > 0)
                {
                    message = $"{message} ({_suppressed} similar messages suppressed)";
                    _suppressed = 0;
                }

                _lastWritten = timestamp;
                return false;
            }
        }
    }
}
