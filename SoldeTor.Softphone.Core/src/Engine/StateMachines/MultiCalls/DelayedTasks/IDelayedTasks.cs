using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    /// <summary>
    /// Stop cancels a pending delayed action; Start schedules it, with or without a parameter.
    /// </summary>
    interface IDelayedTaskBase
    {
        void Stop();
    }

    interface IDelayedTask : IDelayedTaskBase
    {
        void Start();
    }

    interface IDelayedTask<T> : IDelayedTaskBase
    {
        void Start(T param);
    }

    /// <summary>
    /// The Guid tells apart successive timeouts, so a stale timeout can be recognised.
    /// </summary>
    interface IStateTimeOutTaskBase : IDelayedTaskBase
    {
        Guid Guid { get; }
    }
}

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    /// <summary>
    /// Timeout of a state; the Guid of the queued event tells whether it is still the current one.
    /// </summary>
    interface IStateTimeOutTask : IStateTimeOutTaskBase, IDelayedTask
    {
    }

    interface IStateTimeOutTask<T> : IStateTimeOutTaskBase, IDelayedTask<T>
    {
    }
}
