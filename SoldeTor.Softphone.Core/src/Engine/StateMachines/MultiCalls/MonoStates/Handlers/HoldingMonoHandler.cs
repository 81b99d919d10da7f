/*
 * Manages a call while a hold request is pending. On entry it asks the server to hold the call,
 * then waits for a CallStateChanged event to confirm. OnHold moves to the OnHold state. Connected
 * means the hold did not take effect, so it shows ON_HOLD_FAILED and returns to Connected. Idle or
 * Disconnected end in Idle. A rejected or failed hold request returns to Connected at once with
 * the same message. The six-second timeout is handled with Connected as the fallback, and a
 * disconnect request during the wait moves to Disconnecting.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    using System;
    using System.Threading.Tasks;

    using CALBEREL.SoldeTor.Localization;

    using StateMachineEvents;

    using Utility.Server.EventHub.V2.Events;

    using SoldeTor.Softphone.Core.DependencyInjection;

    internal class HoldingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// Six-second limit for a pending hold, handed to the timeout base together with
        /// HoldingStateTimeout.
        /// </summary>
        public static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(6);

        public HoldingMonoHandler(
            IDependencyContainer dependencies,
            ICall call)
            : base(dependencies,
                   call,
                   MonoState.Holding,
                   StateTimeout,
                   StateMachineEvents.EventNames.HoldingStateTimeout)
        {
        }

        protected internal override Task<ITransition<MonoState>> OnEnterAsync(
            MonoState previous,
            object param)
        {
            this.LogInfo($"{nameof(OnEnterAsync)} in State: {this.State} from State: {previous} with param: {param?.GetType().ToString() ?? "<null>"}");

            this.CallService.AddLogEntry("Try to put call on hold", this.Call?.Id);

            // The state is left here only when TryHoldApiAsync reports a failure; otherwise it
            // returns Empty and waits for events.
            return TryHoldApiAsync();
        }

        protected internal override Task<ITransition<MonoState>> OnHandleAsync(
            StateMachineEvents.EventNames eventName,
            object param)
        {
            this.LogInfo($"{nameof(OnHandleAsync)} in State: {this.State} with event: {eventName} and param: {param?.GetType().ToString() ?? "<null>"}");
            // The method is not async, so branches that produce a plain transition wrap it in
            // Task.FromResult.
            switch (eventName)
            {
                case StateMachineEvents.EventNames.CallStateChanged:

                    // Any param that is not a CallStateChangedEvent, null included, throws
                    // InvalidEventParameterException below.
                    var dto = param as CallStateChangedEvent;
                    if (dto != null)
                    {
                        return Process(dto);
                    }

                    if (!(param is CallStateChangedEvent))
                    {
                        throw new InvalidEventParameterException<MonoState>(
                            eventName, param, State, typeof(CallStateChangedEvent));
                    }

                    break;

                case StateMachineEvents.EventNames.UserHoldedCall:
                    // nothing to do
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);

                case StateMachineEvents.EventNames.DisconnectingCall:
                    return MonoTransition.ToDisconnectingAsync();

                case StateMachineEvents.EventNames.HoldingStateTimeout:
                    var eventArgs = param as StateMachineEvents.StateTimeoutEventArgs;
                    if (eventArgs != null)
                    {
                        // HandleTimeOut is given Connected as the fallback transition for a hold
                        // that is not confirmed in time.
                        return Task.FromResult<ITransition<MonoState>>(this.HandleTimeOut(eventArgs, MonoTransition.ToConnected()));
                    }

                    break;

                case StateMachineEvents.EventNames.CallServiceStopped:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());

                case StateMachineEvents.EventNames.CallPartnerChanged:
                    var dtoCallPartner = param as CallPartnerChangedEvent;
                    if (dtoCallPartner != null)
                    {
                        return Task.FromResult<ITransition<MonoState>>(HandleCallPartnerChanged(dtoCallPartner));
                    }

                    if (!(param is CallPartnerChangedEvent))
                    {
                        throw new InvalidEventParameterException<MonoState>(
                            eventName, param, State, typeof(CallPartnerChangedEvent));
                    }

                    break;

                case StateMachineEvents.EventNames.CallConnectionStateChanged:
                    if (param is StateMachineEvents.IceConnectionStateChangedEventArgs)
                    {
                        // on hold its ok
                        return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
                    }

                    // Any other payload for this event breaks out to HandleInvalidEvent.
                    break;

                case StateMachineEvents.EventNames.MediaConnectionCancelled:
                    return HandleMediaConnectionCancelled(true);

                case StateMachineEvents.EventNames.DisposeCall:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());
            }

            return Task.FromResult<ITransition<MonoState>>(HandleInvalidEvent(eventName));
        }

        private async Task<ITransition<MonoState>> TryHoldApiAsync()
        {
            try
            {
                // A false result from Hold and an exception are handled alike: ON_HOLD_FAILED is
                // set with argument 2 and the call returns to Connected.
                var result = await ApiClient.Hold(this.Call.Id);
                if (!result)
                {
                    this.CallService.SetMessage(MessageCode.ON_HOLD_FAILED, 2);
                    return MonoTransition.ToConnected();
                }

                return MonoTransition.Empty;
            }
            catch (Exception e)
            {
                this.LogError(e);
                this.CallService.SetMessage(MessageCode.ON_HOLD_FAILED, 2);
                return MonoTransition.ToConnected();
            }
        }

        private Task<ITransition<MonoState>>
           Process(CallStateChangedEvent callStateChangedEvent)
        {
            this.LogInfo($"Call state changed: {callStateChangedEvent.State} (Call {callStateChangedEvent.CallId})");

            // Capabilities are stored before the state switch, so they are updated even when no
            // transition follows.
            this.Call.Capabilities = callStateChangedEvent.Capabilities;

            switch (callStateChangedEvent.State)
            {
                case Utility.Server.Models.CallState.OnHold:
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToOnHold());

                case Utility.Server.Models.CallState.Connected:
                    this.CallService.SetMessage(MessageCode.ON_HOLD_FAILED, 2);
                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToConnected());

                case Utility.Server.Models.CallState.Idle:
                case Utility.Server.Models.CallState.Disconnected:

                    return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToIdle());
            }

            // Any other call state keeps the handler in Holding until a later event or the
            // timeout.
            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }
    }
}
