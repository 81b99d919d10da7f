/*
 * Handles the Repair state of one call's state machine after its connection is lost. On entry it
 * records the state it came from and attempts a repair; later events either retry the attempt, end
 * the call, or are rejected. An attempt runs only while the event hub is connected, then branches
 * on the ICE state and, if needed, on the WebRTC state, ending in a disconnect or a reconnect
 * through the call service. A successful repair returns to the recorded previous state. A
 * reconnect timeout queues a RetryRepair event, and the base class is given a 20-second span with
 * RepairStateTimeOut, which this handler answers by disconnecting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;
using IDependencyContainer = SoldeTor.Softphone.Core.DependencyInjection.IDependencyContainer;
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    internal class RepairMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// Pause before the ICE state is checked again during self-repair, applied on every
        /// platform except Android.
        /// </summary>
        private readonly TimeSpan _beforeReconnectingInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Set on entry and read by GoBackAsync; only Connected, Dialing and OnHold are returned
        /// to, and any other value leads to disconnecting.
        /// </summary>
        private MonoState _previousState;
        /// <summary>
        /// Filled only by CheckIsCallConnectedAsync, so it stays null until the server has been
        /// queried; it is passed unchanged to ReconnectCallAsync.
        /// </summary>
        private List<StunTurnServerDto> _stunTurnServers;

        public RepairMonoHandler(IDependencyContainer dependencies, ICall call) :
            base(dependencies, call, MonoState.Repair, TimeSpan.FromSeconds(20), 
                StateMachineEvents.EventNames.RepairStateTimeOut)
        {
        }

        protected internal override Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object o)
        {
            // Stored before the first repair attempt, because that attempt can reach GoBackAsync
            // right away.
            _previousState = previous;

            CallService.AddLogEntry("Connection lost", Call?.Id);

            return TryRepairAsync();
        }

        protected internal override Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case EventNames.CallStateChanged:
                    return HandleCallStateChanged(param as CallStateChangedEvent);
                case EventNames.EventHubConnected:
                    return HandleEventHubConnectedAsync();
                case EventNames.CallConnectionStateChanged:
                case EventNames.ApiIsConnected:
                // All three events restart the full repair path, using the call's current ICE and
                // WebRTC states.
                case EventNames.RetryRepair:
                    return TryRepairAsync();
                case EventNames.DisconnectingCall:
                    // Returns the transition synchronously, with no repair attempt or server
                    // lookup.
                    return Task.FromResult(MonoTransition.ToDisconnecting());
                case EventNames.RepairStateTimeOut:
                    return MonoTransition.ToDisconnectingAsync();
                case EventNames.DisposeCall:
                    return MonoTransition.ToIdleAsync();
                case EventNames.CallPartnerChanged:
                    if (param is CallPartnerChangedEvent eventArgs)
                    {
                        return Task.FromResult(HandleCallPartnerChanged(eventArgs));
                    }
                    // A CallPartnerChanged event without a CallPartnerChangedEvent payload throws
                    // instead of being ignored.
                    throw new InvalidEventParameterException<MonoState>
                        (eventName, param, State, typeof(CallPartnerChangedEvent));
                default:
                    return HandleInvalidEventAsync(eventName);
            }
        }

        internal virtual Task<ITransition<MonoState>> HandleCallStateChanged(CallStateChangedEvent e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Capabilities are copied before the state is examined, so they are updated even when
            // Repair stays unchanged.
            Call.Capabilities = e.Capabilities;

            LogInfo($"{nameof(HandleCallStateChanged)} with {nameof(CallStateChangedEvent.State)}: '{e.State}'");

            // Connected from the server starts a repair, Disconnected ends
            // the call, and every other state leaves Repair unchanged.
            switch (e.State)
            {
                case CallState.Connected:
                    return TryRepairAsync();
                case CallState.Disconnected:
                    return MonoTransition.ToIdleAsync();
            }

            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        internal virtual Task<ITransition<MonoState>> HandleEventHubConnectedAsync()
        {
            LogInfo($"{nameof(HandleEventHubConnectedAsync)} with {nameof(EventHub.IsHubConnected)}: '{EventHub.IsHubConnected}'");

            // The ping is sent before IsHubConnected is checked; a hub that is still down leaves
            // the state unchanged until a later event.
            EventHub.FastPing();

            if (!EventHub.IsHubConnected)
            {
                return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
            }

            return IsCallOnServerExistsAsync();
        }

        /// <summary>
        /// Any failure of the server lookup or the repair that follows is logged and swallowed
        /// here. The result is an empty transition, so the call stays in Repair.
        /// </summary>
        internal virtual async Task<ITransition<MonoState>> IsCallOnServerExistsAsync()
        {
            try
            {
                LogInfo($"{nameof(IsCallOnServerExistsAsync)}");

                // The server is the authority: a call it no longer reports as Connected or
                // OnHold is disconnected locally instead of repaired.
                return await CheckIsCallConnectedAsync() ? await TryRepairAsync()
                    : await MonoTransition.ToDisconnectingAsync();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return MonoTransition.Empty;
        }

        private async Task<bool> CheckIsCallConnectedAsync()
        {
            try
            {
                LogInfo("Requesting existing calls on Server");

                var callInfo = await ApiClient.GetCallAsync(Call.Id);
                var callState = callInfo.State;
                // Cached for the later reconnect; each successful lookup replaces the previous
                // list.
                _stunTurnServers = callInfo.StunTurnServers;
                LogInfo($"Call state is '{callState}'");

                return IsCallInServerConnected(callState);
            }
            catch (Exception ex)
            {
                LogError(ex, "Checking calls on server failed");
                // Rethrown so that IsCallOnServerExistsAsync decides the outcome instead of
                // treating a failed lookup as a disconnected call.
                throw;
            }
        }

        private bool IsCallInServerConnected(CallState? callState)
        {
            // A null state counts as not connected, so IsCallOnServerExistsAsync disconnects the
            // call.
            return callState == CallState.Connected || callState == CallState.OnHold;
        }

        internal virtual Task<ITransition<MonoState>> TryRepairAsync()
        {
            LogInfo($"{nameof(TryRepairAsync)} with {nameof(EventHub.IsHubConnected)}: '{EventHub.IsHubConnected}'");

            // With the hub down, nothing is attempted; EventHubConnected or ApiIsConnected later
            // restarts the attempt.
            return EventHub.IsHubConnected 
                ? TryRepairAsync(Call.IceConnectionState)
                : Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        internal virtual Task<ITransition<MonoState>> TryRepairAsync(IceConnectionState state)
        {
            LogInfo($"{nameof(TryRepairAsync)} with {nameof(IceConnectionState)}: '{state}'");

            // Checking means ICE is still negotiating, so the handler waits. Connected or
            // Disconnected may recover on their own; any other ICE state is judged by the WebRTC
            // state.
            switch (state)
            {
                case IceConnectionState.Checking:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
                case IceConnectionState.Connected:
                case IceConnectionState.Disconnected:
                    return TrySelfRepairAsync();
            }
            return TryRepairAsync(Call.WebRTCState);
        }

        internal virtual async Task<ITransition<MonoState>> TrySelfRepairAsync()
        {
            LogInfo($"{nameof(TrySelfRepairAsync)} with {nameof(IceConnectionState)}: '{Call.IceConnectionState}'");

            if (Call.IceConnectionState == IceConnectionState.Connected)
            {
                return await GoBackAsync();
            }
            
            // On Android the state is rechecked immediately, with no delay.
            if (Device.RuntimePlatform != Device.Android)
            {
                await Task.Delay(_beforeReconnectingInterval);
            }
            LogInfo($"{nameof(TrySelfRepairAsync)} after delay with {nameof(IceConnectionState)}: '{Call.IceConnectionState}'");
            
            // Example: ICE is Disconnected on entry and Connected after 500 ms, so the call goes
            // back; if it is still Disconnected, the WebRTC state decides.
            return Call.IceConnectionState == IceConnectionState.Connected
                        ? await GoBackAsync()
                        : await TryRepairAsync(Call.WebRTCState);
        }


        internal virtual Task<ITransition<MonoState>> TryRepairAsync(WebRTCState state)
        {
            LogInfo($"{nameof(TryRepairAsync)} with {nameof(WebRTCState)}: '{state}'");

            // Only New, Initializing, Connecting and Connected count as alive; for example,
            // ConnectionConnected leads to a reconnect, and any other state disconnects.
            return !IsWebRTCConnectionAlive(state)
                ? MonoTransition.ToDisconnectingAsync()
                : TryReconnectCallAsync();
        }

        private bool IsWebRTCConnectionAlive(WebRTCState state)
        {
            return state == WebRTCState.ConnectionNew
                   || state == WebRTCState.ConnectionInitializing
                   || state == WebRTCState.ConnectionConnecting
                   || state == WebRTCState.ConnectionConnected;
        }

        internal virtual async Task<ITransition<MonoState>> TryReconnectCallAsync()
        {
            try
            {
                LogInfo($"CallConnectionState {Call.IceConnectionState}. Reconnecting the call");
                // CancellationToken.None means leaving Repair does not cancel this reconnect.
                await CallService.ReconnectCallAsync(Call.Id, _stunTurnServers, CancellationToken.None);
                LogInfo("ReconnectCallAsync finished");

                // A finished reconnect does not by itself leave Repair; the handler returns only
                // if ICE already reports Connected, and otherwise waits for a later event.
                return await TryGoBackAsync();
            }
            catch (TimeoutException timeoutException)
            {
                LogError(timeoutException, "ReconnectCallAsync timeouted");
                // OnHandleAsync routes the queued RetryRepair event back to TryRepairAsync. Other
                // exceptions queue no retry, so only a later event or the Repair timeout moves the
                // call on.
                CallService.AddEventToQueue(
                    StateMachineEvents.EventNames.RetryRepair, 
                    new CallEvent { CallId = Call.Id });
            }
            catch (Exception ex)
            {
                LogError(ex, "ReconnectCallAsync failed");
            }

            return MonoTransition.Empty;
        }

        internal virtual Task<ITransition<MonoState>> TryGoBackAsync()
        {
            LogInfo($"{nameof(TryGoBackAsync)} with {nameof(IceConnectionState)}: '{Call.IceConnectionState}'");

            return Call.IceConnectionState == IceConnectionState.Connected
                ? GoBackAsync()
                : Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        internal virtual Task<ITransition<MonoState>> GoBackAsync()
        {
            switch (_previousState)
            {
                case MonoState.Connected:
                    return MonoTransition.ToConnectedAsync();
                case MonoState.Dialing:
                    return MonoTransition.ToDialingAsync();
                case MonoState.OnHold:
                    return MonoTransition.ToOnHoldAsync();
            }

            // Returning to any state other than these three is not supported, so the call is ended
            // instead.
            return MonoTransition.ToDisconnectingAsync();
        }

        public override Task ExitAsync()
        {
            // Logged on every exit from Repair, whichever transition caused it.
            CallService.AddLogEntry("Connection connected", Call?.Id);
            return base.ExitAsync();
        }
    }
}
