/*
 * Adds a parameter to a delayed task. Start(param) stores the value before the timer starts, and
 * Stop clears it back to default.
 */
using System;
using System.Threading;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    internal abstract class DelayedTaskBase<T> : DelayedTaskBase, IDelayedTask<T>
    {
        protected internal new abstract void InvokeAction(CancellationToken token, T param);

        protected T Param { get; private set; }

        protected DelayedTaskBase(TimeSpan delay)
            :base(delay)
        {
        }

        public virtual void Start(T param)
        {
            Param = param;
            base.Start();
        }

        public override void Stop()
        {
            Param = default(T);
            base.Stop();
        }

        /// <summary>
        /// Param is read when the timer fires, not when Start was called.
        /// </summary>
        protected internal override void InvokeAction(CancellationToken token) => InvokeAction(token, Param);
    }
}
