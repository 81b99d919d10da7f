/*
 * Runs an action once after a fixed delay and supports restarting and cancelling it.
 * DelayedTaskBase keeps one CancellationTokenSource for each start: Start cancels the previous
 * one, so only the latest pending start can fire, and Stop cancels the current one. DelayedTask
 * supplies the action, which either takes the token or, through Init and StartNew, is a
 * parameterless action that ignores it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    internal class DelayedTask : DelayedTaskBase, IDelayedTask
    {
        private readonly Action<CancellationToken> _action;

        public DelayedTask(TimeSpan delay, Action<CancellationToken> action)
            : base(delay)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }
        protected internal override void InvokeAction(CancellationToken token) => _action.Invoke(token);

        /// <summary>
        /// Init only builds the task and does not start it; StartNew also starts it.
        /// </summary>
        public static IDelayedTask Init(TimeSpan delay, Action action) => new DelayedTask(delay, _ => action());
        public static IDelayedTask StartNew(TimeSpan delay, Action action)
        {
            IDelayedTask t = Init(delay, action);
            t.Start();
            return t;
        }

        void IDelayedTask.Start() => base.Start();
    }

    internal abstract class DelayedTaskBase : IDelayedTaskBase
    {
        private readonly TimeSpan _delay;

        /// <summary>
        /// Source for the latest start. Every Start replaces it, and Stop does not reset it.
        /// </summary>
        private CancellationTokenSource _cancellation;

        protected DelayedTaskBase(TimeSpan delay)
        {
            _delay = delay;
        }

        protected virtual void Start()
        {
            _cancellation?.Cancel();
            var cancellation = new CancellationTokenSource();
            _cancellation = cancellation;
            // do not wait till Delay() will compete since after system will return from current
            // method we won't be able to cancel the task
            // Instead of await we can use ContinueWith()
            Task.Delay(_delay, cancellation.Token).ContinueWith(task =>
            {
                // if disposed or cancelled, exit
                if (task.IsCanceled || cancellation.IsCancellationRequested)
                {
                    return;
                }

                // The token is passed on, so the action can still notice a Stop that happens after
                // the delay has ended.
                InvokeAction(cancellation.Token);
            });
        }

        public virtual void Stop()
        {
            _cancellation?.Cancel();
        }

        protected internal abstract void InvokeAction(CancellationToken token);

    }
}
