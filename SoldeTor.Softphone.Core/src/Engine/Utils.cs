/*
 * Debounces a callback: each call cancels the pending delay and starts a new one. The callback
 * runs on the captured synchronization context only if no further call arrives within the delay,
 * given in milliseconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SoldeTor.Softphone.Core.Engine
{
    public static class Utils
    {
        public static void Throttle(double delay, ref CancellationTokenSource cts, Action callback)
        {
            Interlocked.Exchange(ref cts, new CancellationTokenSource()).Cancel();
            var token = cts.Token;
            Task.Delay(TimeSpan.FromMilliseconds(delay), token).ContinueWith(_ => callback?.Invoke(), CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
