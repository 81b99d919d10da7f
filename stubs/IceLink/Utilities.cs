// Stand-in for the WebRTC media library (FM.IceLink): futures, threads, clocks and helpers, written from the app's calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace FM.IceLink
{
    /// <summary>
    /// The result of an operation that completes later. Callbacks added with Then run once, on the
    /// thread that resolves or rejects it, or at once when it has already completed.
    /// </summary>
    public abstract class Future<T>
    {
        private readonly object _lock = new object();
        private readonly List<(Action<T> resolve, Action<Exception> reject)> _callbacks = new List<(Action<T>, Action<Exception>)>();
        private bool _completed;
        private T _result;
        private Exception _exception;

        public Future<T> Then(Action<T> resolve, Action<Exception> reject = null)
        {
            bool completed;
            lock (_lock)
            {
                completed = _completed;
                if (!completed)
                {
                    _callbacks.Add((resolve, reject));
                }
            }
            if (completed)
            {
                Invoke(resolve, reject);
            }
            return this;
        }

        public Task<T> ToTask()
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Then(r => tcs.TrySetResult(r), e => tcs.TrySetException(e));
            return tcs.Task;
        }

        protected bool Complete(T result, Exception exception)
        {
            List<(Action<T> resolve, Action<Exception> reject)> callbacks;
            lock (_lock)
            {
                if (_completed)
                {
                    return false;
                }
                _completed = true;
                _result = result;
                _exception = exception;
                callbacks = new List<(Action<T>, Action<Exception>)>(_callbacks);
                _callbacks.Clear();
            }
            foreach (var (resolve, reject) in callbacks)
            {
                Invoke(resolve, reject);
            }
            return true;
        }

        private void Invoke(Action<T> resolve, Action<Exception> reject)
        {
            try
            {
                if (_exception == null)
                {
                    resolve?.Invoke(_result);
                }
                else
                {
                    reject?.Invoke(_exception);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception in a future callback.", ex);
            }
        }
    }

    /// <summary>
    /// A future that its owner completes.
    /// </summary>
    public class Promise<T> : Future<T>
    {
        public bool Resolve(T result)
        {
            return Complete(result, null);
        }

        public bool Reject(Exception exception)
        {
            return Complete(default(T), exception ?? new Exception("Promise rejected."));
        }
    }

    /// <summary>
    /// A background thread, and dispatch of work to the thread pool.
    /// </summary>
    public class ManagedThread
    {
        private readonly Thread _thread;

        public ManagedThread(Action<ManagedThread> loop)
        {
            _thread = new Thread(() => loop(this)) { IsBackground = true };
        }

        public void Start()
        {
            _thread.Start();
        }

        public static void Dispatch(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error("Unhandled exception in dispatched work.", ex);
                }
            });
        }

        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }

    /// <summary>
    /// Monotonic clock in 100-nanosecond ticks.
    /// </summary>
    public static class ManagedStopwatch
    {
        public static long GetTimestamp()
        {
            return (long)(Stopwatch.GetTimestamp() * ((double)Constants.TicksPerSecond / Stopwatch.Frequency));
        }
    }

    public static class Constants
    {
        public const long NanosecondsPerTick = 100;
        public const long TicksPerMillisecond = 10000;
        public const long TicksPerSecond = 10000000;
    }

    public static class MathAssistant
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static long Max(long a, long b) => Math.Max(a, b);
        public static double Max(double a, double b) => Math.Max(a, b);
        public static int Abs(int a) => Math.Abs(a);
        public static long Abs(long a) => Math.Abs(a);
        public static double Abs(double a) => Math.Abs(a);
        public static double Sqrt(double a) => Math.Sqrt(a);
    }

    /// <summary>
    /// Converts between ticks and the compact (middle 32 bits) NTP form used in RTCP report blocks:
    /// 16 bits of seconds and 16 bits of fraction. The offset is added to ticks before packing.
    /// </summary>
    public class NetworkTimeProtocol
    {
        private readonly long _offsetTicks;

        public NetworkTimeProtocol(long offsetTicks)
        {
            _offsetTicks = offsetTicks;
        }

        public long TicksToCompactNtp(long ticks)
        {
            var t = ticks + _offsetTicks;
            var seconds = (t / Constants.TicksPerSecond) & 0xFFFF;
            var fraction = (t % Constants.TicksPerSecond) * 65536 / Constants.TicksPerSecond;
            return (seconds << 16) | (fraction & 0xFFFF);
        }

        public long CompactNtpToTicks(long compactNtp)
        {
            var seconds = (compactNtp >> 16) & 0xFFFF;
            var fraction = compactNtp & 0xFFFF;
            return seconds * Constants.TicksPerSecond + fraction * Constants.TicksPerSecond / 65536 - _offsetTicks;
        }
    }

    /// <summary>
    /// Socket options. No media flows in this stand-in, so the DSCP flags are only kept.
    /// </summary>
    public static class UdpSocket
    {
        public static bool AttemptIPv4Dscp { get; set; }
        public static bool AttemptIPv6Dscp { get; set; }
    }
}
