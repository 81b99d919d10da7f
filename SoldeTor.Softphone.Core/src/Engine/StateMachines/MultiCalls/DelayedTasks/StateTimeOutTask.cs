using System;
using System.ComponentModel;
using System.Threading;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks
{
    /// <summary>
    /// Timer that queues a timeout event for a call; each Start gets a new Guid so that timeouts
    /// from earlier starts can be recognised as stale.
    /// </summary>
    internal class StateTimeOutTask : DelayedTaskBase, IStateTimeOutTask
    {
        private readonly ICallService _callService;
        private readonly EventNames _eventName;

        public Guid Guid { get; private set; }
        public Guid CallId { get; }

        public StateTimeOutTask(TimeSpan delay, ICallService callService, EventNames eventName, Guid callId)
            : base(delay)
        {
            // An event name outside the enum is rejected here, so the timer can never queue an
            // unknown event.
            if (!Enum.IsDefined(typeof(EventNames), eventName))
                throw new InvalidEnumArgumentException(nameof(eventName), (int)eventName, typeof(EventNames));

            _callService = callService ?? throw new ArgumentNullException(nameof(callService));

            _eventName = eventName;
            CallId = callId;
        }

        void IDelayedTask.Start()
        {
            // The Guid is replaced before the timer starts, so anything that fires under the
            // previous Guid no longer matches. The earlier start is cancelled before the Guid changes.
            Stop();
            Guid = Guid.NewGuid();
            base.Start();
        }

        protected internal override void InvokeAction(CancellationToken token)
        {
            // If Start was never called, Guid is still empty and nothing is queued. The Guid is
            // read before the check, so a Guid of a later start is only read once this timer is
            // cancelled.
            var guid = Guid;
            if (token.IsCancellationRequested || guid == Guid.Empty)
                return;

            // The event goes through the call service queue and is not handled on this thread, so
            // it is processed in order with the other events.
            _callService.AddEventToQueue(_eventName, new MonoStateTimeoutEventArgs(CallId, guid));
        }
    }
}
