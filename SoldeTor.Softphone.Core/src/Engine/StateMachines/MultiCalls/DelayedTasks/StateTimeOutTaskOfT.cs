using System;
using System.ComponentModel;
using System.Threading;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    /// <summary>
    /// Typed version of StateTimeOutTask that also passes the parameter given at Start into the
    /// event.
    /// </summary>
    internal class StateTimeOutTask<T> : DelayedTaskBase<T>, IStateTimeOutTask<T> where T : class
    {
        private readonly ICallService _callService;
        private readonly EventNames _eventName;

        public Guid Guid { get; private set; }
        public Guid CallId { get; }

        public StateTimeOutTask(TimeSpan delay, ICallService callService, EventNames eventName, Guid callId)
            : base(delay)
        {
            if (!Enum.IsDefined(typeof(EventNames), eventName))
                throw new InvalidEnumArgumentException(nameof(eventName), (int)eventName, typeof(EventNames));

            _callService = callService ?? throw new ArgumentNullException(nameof(callService));

            _eventName = eventName;
            CallId = callId;
        }

        public override void Start(T param)
        {
            // A new Guid on every Start makes timeouts from earlier starts stale, in the same way
            // as in the non-generic task. The earlier start is cancelled before the Guid changes.
            Stop();
            Guid = Guid.NewGuid();
            base.Start(param);
        }

        protected internal override void InvokeAction(CancellationToken token, T param)
        {
            // Nothing is queued if the timer was cancelled or if Start was never called (Guid
            // still empty). The Guid is read before the check, so a Guid of a later start is only
            // read once this timer is cancelled.
            var guid = Guid;
            if (token.IsCancellationRequested || guid == Guid.Empty)
                return;

            // The payload is the Param stored at Start; after Stop it is null.
            _callService.AddEventToQueue(_eventName, new MonoStateTimeoutEventArgs<T>(CallId, guid, param));
        }
    }
}
