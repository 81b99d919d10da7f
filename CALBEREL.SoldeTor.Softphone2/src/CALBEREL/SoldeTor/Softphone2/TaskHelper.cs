using System;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// Helpers for work that must not block its caller for long.
    /// </summary>
    internal static class TaskHelper
    {
        /// <summary>
        /// Runs the action on the thread pool and waits at most the timeout. A running .NET thread
        /// cannot be aborted, so on timeout the caller goes on and the action finishes on its own;
        /// the result tells whether it finished in time. An exception thrown in time reaches the caller.
        /// </summary>
        public static bool RunAndAbortAfter(Action action, TimeSpan timeout)
        {
            var task = Task.Run(action);
            if (Task.WhenAny(task, Task.Delay(timeout)).GetAwaiter().GetResult() != task)
            {
                return false;
            }

            task.GetAwaiter().GetResult();
            return true;
        }
    }
}
