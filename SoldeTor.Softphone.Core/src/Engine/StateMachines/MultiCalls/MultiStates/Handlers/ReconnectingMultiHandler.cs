/*
 * Decides what the line does after the event hub starts reconnecting. On entry, an outgoing call
 * still in Dialing or Signaling gets EventHubReconnecting forwarded to it; with no call machines
 * at all the call service is restarted and the state stays; otherwise it moves to Synchronizing
 * only if the hub is already connected. While in this state, call events are forwarded to their
 * call, EventHubConnected retries the move to Synchronizing, AllCallsRemoved tries to line in,
 * CallServiceStopped goes to NotIn, and any other event leaves the state unchanged.
 */
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using ObjectiveCharlie.PhoneEngine;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    /// <inheritdoc />
    internal class ReconnectingMultiHandler : CallsMultiStateHandlerBase
    {
        public ReconnectingMultiHandler(IDependencyContainer dependencies, IMonoMachinesCollection callMachinesCollection)
            : base(dependencies, callMachinesCollection, MultiState.Reconnecting)
        {
        }

        /// <inheritdoc />
        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            // FirstOrDefault picks only the first machine in Dialing or Signaling; any further
            // such machine is not told about the reconnect.
            IMonoStateMachine originalOutCall =
                CallMachines.GetAll().FirstOrDefault(call => call.CurrentState == MonoState.Dialing ||
                                                             call.CurrentState == MonoState.Signaling);

            if (originalOutCall != null)
            {
                return TransitToCallAsync(StateMachineEvents.EventNames.EventHubReconnecting,
                                          new CallEvent { CallId = originalOutCall.CallId });
            }

            // Reached only when no machine is dialing or signaling.
            if (CallMachines.Any() == false)
            {
                return RestartAsync();
            }

            // Calls exist but none is an outgoing call in progress.
            return TryToSynchronizingAsync();
        }

        /// <inheritdoc />
        public override Task<ITransition<MultiState>> HandleAsync(StateMachineEvents.EventNames eventName, object param)
        {
            switch(eventName)
            {
                case StateMachineEvents.EventNames.AllCallsRemoved:
                    return TryToLineInAsync();
                case StateMachineEvents.EventNames.EventHubConnected:
                    return TryToSynchronizingAsync();
                case StateMachineEvents.EventNames.CallServiceStopped:
                    return ToNotInAsync();
                    
                // These call events are passed on to the call they concern, with the event name
                // and parameter unchanged.
                case StateMachineEvents.EventNames.CallConnectionStateChanged:
                case StateMachineEvents.EventNames.DisconnectingCall:
                case StateMachineEvents.EventNames.AudioStreamStateChanged:
                case StateMachineEvents.EventNames.RepairStateTimeOut:
                    return TransitToCallAsync(eventName, param);
            }

            // Any other event returns Empty, so the state does not change.
            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        internal virtual Task<ITransition<MultiState>> TryToSynchronizingAsync()
        {
            return Task.FromResult(TryToSynchronizing());
        }

        internal virtual ITransition<MultiState> TryToSynchronizing()
        {
            return TryToSynchronizing(EventHub.IsHubConnected);
        }

        /// <summary>
        /// With the hub down this returns Empty and the machine waits in Reconnecting until
        /// EventHubConnected calls it again.
        /// </summary>
        internal virtual ITransition<MultiState> TryToSynchronizing(bool isEventHubConnected)
        {
            if (isEventHubConnected == false)
            {
                return MultiTransition.Empty;
            }

            return MultiTransition.ToSynchronizing();
        }

        /// <summary>
        /// Returns Empty after the restart, so the state stays Reconnecting and later events decide
        /// the next move.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> RestartAsync()
        {
            LogSoftphone.Info("No callId. Restarting");

            CallService.Restart();

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }
    }
}
