/*
 * Runs the state machine for a single call and mirrors each CurrentState onto ICall.State. The
 * public constructor builds one handler per state, the base keys them by their State, and the
 * machine starts in Initiating. HandleEventAsync does not handle events itself; it adds them to a
 * queue whose callback passes each one to the base handling, logging and rethrowing any exception.
 * Dispose disposes that queue.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObjectiveCharlie.PhoneEngine;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates
{
    /// <inheritdoc cref="IStateMachine{TState}" />
    /// <inheritdoc cref="IMonoStateMachine" />
    internal class MonoStateMachine : StateMachineBase<MonoState>, IMonoStateMachine
    {
        /// <summary>
        /// The call whose State is kept equal to CurrentState in OnCurrentStateChanged.
        /// </summary>
        private readonly ICall _call;

        protected ISoftphoneEventsQueue<(StateMachineEvents.EventNames, object)> EventsQueue { get; }

        /// <summary>
        /// The chained protected constructor, and so the base, runs before this body, so _call and
        /// EventsQueue are assigned only after base initialisation.
        /// </summary>
        public MonoStateMachine(IDependencyContainer dependencies, ICall call)
            : this(dependencies, call.Id, InitHandlers(dependencies, call))
        {
            _call = call;
            _call.State = MonoState.Initiating;

            // The callback calls base.HandleEventAsync directly; calling this class's override
            // would add the item to the queue again instead of handling it.
            EventsQueue = new SoftphoneEventsQueueV2<(StateMachineEvents.EventNames, object)>(
                async queueitem =>
                {
                    try
                    {
                        await base.HandleEventAsync(queueitem.Item1, queueitem.Item2);
                    }
                    catch(Exception e)
                    {
                        LogSoftphone.Instance.Error(e);
                        throw;
                    }
                },
                LogSoftphone.Instance);
        }

        /// <inheritdoc />
        protected MonoStateMachine(IDependencyContainer dependencies, Guid callId,
                                   IEnumerable<IStateHandler<MonoState>> handlers)
            : base(dependencies, MonoState.Initiating, handlers.ToDictionary(k => k.State, v => v))
        {
            // Handlers were turned into a dictionary keyed by State in the base call, so two
            // handlers for one state throw ArgumentException before this line runs.
            CallId = callId;
        }

        /// <summary>
        /// Fourteen handlers, one per state from Initiating to Repair, all sharing the same
        /// dependencies and call; Empty has none.
        /// </summary>
        private static IEnumerable<IStateHandler<MonoState>> InitHandlers(IDependencyContainer dependencies, ICall call)
        {
            return new IStateHandler<MonoState>[]
                   {
                       new InitiatingMonoHandler(dependencies, call),
                       new DialingMonoHandler(dependencies, call),
                       new SignalingMonoHandler(dependencies, call),
                       new AcceptingMonoHandler(dependencies, call),
                       new RejectingMonoHandler(dependencies, call),
                       new BusyMonoHandler(dependencies, call),
                       new ConnectedMonoHandler(dependencies, call),
                       new HoldingMonoHandler(dependencies, call),
                       new OnHoldMonoHandler(dependencies, call),
                       new UnholdingMonoHandler(dependencies, call),
                       new DisconnectingMonoHandler(dependencies, call),
                       new IdleMonoHandler(dependencies, call),
                       new ErrorMonoStateHandler(dependencies, call),
                       new RepairMonoHandler(dependencies, call)
                   };
        }

        /// <inheritdoc />
        public Guid CallId { get; }

        /// <inheritdoc />
        public override Task HandleEventAsync(StateMachineEvents.EventNames eventName, object param)
        {
            // Returns an already completed task, so the caller never waits for the event to be
            // handled and never sees an exception thrown while handling it.
            EventsQueue.AddItem((eventName, param));
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            EventsQueue.Dispose();
        }

        protected override void OnCurrentStateChanged()
        {
            // The call's State is updated before the base notification runs.
            _call.State = CurrentState;
            base.OnCurrentStateChanged();
        }

        #region LOG requesthandler calls
        private protected override string LogHandleEvent(StateMachineEvents.EventNames @event, object param)
        {
            string suffix = string.Empty;
            // Only events that carry a call id get the suffix; for a call id starting 3f2a9c1e the
            // log line ends with " - callId:3f2a9...".
            if(param is ICallEvent callEvent)
            {
                suffix = " - callId:" + callEvent.CallId.ToString().Substring(0, 5) + "...";
            }

            return base.LogHandleEvent(@event, param) + suffix;
        }
        #endregion
    }
}
