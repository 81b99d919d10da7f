/*
 * Drives one call through the Unholding state. On entry it asks the server to unhold the call,
 * then waits for server call-state events that move it to Connected, back to OnHold, or to Idle.
 * TimeOutMonoHandlerBase starts a six-second timer on entry, stops it before each event, and
 * starts it again whenever OnHandleAsync returns an empty transition. Every event that leaves the
 * state unchanged therefore restarts the full wait. When the timeout event arrives, the handler
 * moves to OnHold only if the event's Guid matches the Guid of the current timer.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    internal class UnholdingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// Six seconds, counted from entry or from the latest event that left the state unchanged.
        /// </summary>
        public static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(6);

        /// <summary>
        /// The timer queues UnholdingStateTimeout, which is the event handled further down to fall
        /// back to OnHold.
        /// </summary>
        public UnholdingMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(dependencies, call, MonoState.Unholding, StateTimeout, StateMachineEvents.EventNames.UnholdingStateTimeout)
        {
        }

        /// <summary>
        /// Called by the base EnterAsync after the timer has started. Its result is the first
        /// transition, so a failed unhold request leaves the state straight away.
        /// </summary>
        protected internal override Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object param)
        {
            LogInfo($"{nameof(OnEnterAsync)} in State: {State} from State: {previous} with param: {param?.GetType().ToString() ?? "<null>"}");

            CallService.AddLogEntry($"Try to unhold call", Call?.Id);

            return TryUnholdApiAsync();
        }

        /// <summary>
        /// Unrecognised events go to HandleInvalidEvent. A wrong parameter type for
        /// CallStateChanged or CallPartnerChanged throws, while a wrong type for the timeout or
        /// connection events goes to HandleInvalidEvent instead.
        /// </summary>
        protected internal override Task<ITransition<MonoState>> OnHandleAsync(StateMachineEvents.EventNames eventName, object param)
        {
            LogInfo($"{nameof(OnHandleAsync)} in State: {State} with event: {eventName} and param: {param?.GetType().ToString() ?? "<null>"}");

            switch (eventName)
            {
                case StateMachineEvents.EventNames.CallStateChanged:
                    switch (param)
                    {
                        case Utility.Server.EventHub.V2.Events.CallStateChangedEvent callStateChangedEvent:
                            return Process(callStateChangedEvent);
                        default:
                            throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(Utility.Server.EventHub.V2.Events.CallStateChangedEvent));
                    }
                case StateMachineEvents.EventNames.UserUnholdedCall:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty); // Just wait until call is unhold, then proceed with other events.
                case StateMachineEvents.EventNames.DisconnectingCall:
                    // Disconnecting takes priority over the pending unhold, whatever its outcome.
                    return MonoTransition.ToDisconnectingAsync();
                case StateMachineEvents.EventNames.UnholdingStateTimeout:
                    switch(param)
                    {
                        // HandleTimeOut compares the Guids. A stale timeout returns Empty, and the
                        // base then starts the timer again with a new Guid, which gives another
                        // full six seconds.
                        case StateMachineEvents.StateTimeoutEventArgs tout:
                            return Task.FromResult(HandleTimeOut(tout, MonoTransition.ToOnHold()));
                        default:
                            return Task.FromResult(HandleInvalidEvent(eventName));
                    }
                // Stopping the call service ends the state machine for this call in Idle, just as
                // DisposeCall does.
                case StateMachineEvents.EventNames.CallServiceStopped:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());
                case StateMachineEvents.EventNames.CallPartnerChanged:
                    switch (param)
                    {
                        case Utility.Server.EventHub.V2.Events.CallPartnerChangedEvent callPartnerChangedEvent:
                            // Partner changes are delegated to HandleCallPartnerChanged, and its
                            // transition is returned unchanged.
                            return Task.FromResult(HandleCallPartnerChanged(callPartnerChangedEvent));
                        default:
                            throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(Utility.Server.EventHub.V2.Events.CallPartnerChangedEvent));
                    }

                case StateMachineEvents.EventNames.CallConnectionStateChanged:

                    switch (param)
                    {
                        // ICE state changes are ignored here. Because the transition is empty,
                        // each one still restarts the timeout.
                        case StateMachineEvents.IceConnectionStateChangedEventArgs _:
                            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
                        default:
                            return Task.FromResult(HandleInvalidEvent(eventName));
                    }
                case StateMachineEvents.EventNames.MediaConnectionCancelled:
                    return HandleMediaConnectionCancelled(true);

                case StateMachineEvents.EventNames.DisposeCall:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());
                default:
                    return Task.FromResult(HandleInvalidEvent(eventName));
            }
        }

        /// <summary>
        /// If the server answers false, a message is shown and the call returns to OnHold. If it
        /// answers true, the result is Empty and the handler waits for a CallStateChanged event to
        /// confirm the unhold. If an exception is thrown, it is logged, the same message is shown
        /// and the call goes to Idle.
        /// </summary>
        private async Task<ITransition<MonoState>> TryUnholdApiAsync()
        {
            try
            {
                if (false == await ApiClient.UnHold(Call.Id))
                {
                    CallService.SetMessage(MessageCode.CallStateTryUnholdingOnServerFailed);
                    return MonoTransition.ToOnHold();
                }
                return MonoTransition.Empty;
            }
            catch (Exception ex)
            {
                LogError(ex);
                CallService.SetMessage(MessageCode.CallStateTryUnholdingOnServerFailed);
                return MonoTransition.ToIdle();
            }
        }

        private Task<ITransition<MonoState>> Process(Utility.Server.EventHub.V2.Events.CallStateChangedEvent callStateChangedEvent)
        {
            LogInfo($"Call state changed: {callStateChangedEvent.State} (Call {callStateChangedEvent.CallId})");

            // Capabilities are copied from every state event before the switch, including events
            // that leave the state unchanged.
            Call.Capabilities = callStateChangedEvent.Capabilities;

            switch (callStateChangedEvent.State)
            {
                case Utility.Server.Models.CallState.OnHold:
                    // The server still reports the call as held, so the handler keeps waiting for
                    // Connected or for the timeout.
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
                case Utility.Server.Models.CallState.Connected:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToConnected());
                // All three of these states end the call locally in Idle.
                case Utility.Server.Models.CallState.Disconnected:
                case Utility.Server.Models.CallState.Unknown:
                case Utility.Server.Models.CallState.Idle:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());
                // Other server states are ignored, which restarts the timeout.
                default:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
            }
        }
    }
}
