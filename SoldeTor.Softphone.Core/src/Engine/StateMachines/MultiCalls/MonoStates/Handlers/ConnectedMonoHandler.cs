/*
 * Handles events for one call while it is in the Connected state, turning each event name and
 * parameter into a transition of the per-call state machine. HandleAsync switches on the event
 * name, checks that the parameter has the expected type, and either throws
 * InvalidEventParameterException or hands off to a private handler; any event it does not list
 * goes to HandleInvalidEvent. EnterAsync runs on arrival and reports call start or unhold
 * depending on the previous state. It then sends the call to Repair if ICE is already broken.
 * MonoTransition.Empty is returned wherever an event needs no state change.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;
using static SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents.EventNames;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    internal class ConnectedMonoHandler : MonoStateHandlerBase, IHandleCallPartnerChanged
    {
        public ConnectedMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(dependencies, call, MonoState.Connected)
        { }

        public override async Task<ITransition<MonoState>> HandleAsync(EventNames eventName, object param)
        {
            LogInfo($"{nameof(HandleAsync)} in State: {State} with event: {eventName}");

            switch (eventName)
            {
                case CallStateChanged:
                    if (param is CallStateChangedEvent callStateChangedEvent)
                    {
                        return await HandleCallStateChanged(callStateChangedEvent);
                    }

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(CallStateChangedEvent));

                case CallServiceStopped:
                    return MonoTransition.ToIdle();

                // The event args only confirm that the event is well formed; the handler reads the
                // current state from Call.IceConnectionState, not from the args.
                case CallConnectionStateChanged:
                    if (param is IceConnectionStateChangedEventArgs)
                    {
                        return await HandleCallConnectionStateChanged(Call.IceConnectionState);
                    }

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(IceConnectionStateChangedEventArgs));

                case DisconnectingCall:
                    return MonoTransition.ToDisconnecting();

                case UserHoldedCall:
                    return MonoTransition.ToHolding();

                // The parameter is ignored; the handler reads the stream state from the call
                // itself.
                case AudioStreamStateChanged:
                    return HandleAudioStreamStateChanged();

                case CallPartnerChanged:
                    if (param is CallPartnerChangedEvent callPartnerChangedEvent)
                        return HandleCallPartnerChanged(callPartnerChangedEvent);

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(CallPartnerChangedEvent));

                case Redirect:
                    if (param is RedirectEventArgs redirectEventArgs)
                        return await HandleRedirect(redirectEventArgs);

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State, typeof(RedirectEventArgs));

                case MediaConnectionCancelled:
                    return await HandleMediaConnectionCancelled(true);

                case DisposeCall:
                    // fail safe.
                    return MonoTransition.ToIdle();

                default:
                    return HandleInvalidEvent(eventName);
            }
        }

        public override async Task<ITransition<MonoState>> EnterAsync(MonoState previous, object param)
        {
            // Start is reported only when arriving from Accepting or Dialing, so coming back from
            // hold, repair or other states does not report a second start.
            if (previous == MonoState.Accepting || previous == MonoState.Dialing)
            {
                CallService.OnCallStarted(Call.Id);
            }

            if (previous == MonoState.Unholding || previous == MonoState.OnHold)
            {
                // The unhold is reported to CallService before Call.OnUnheld runs, so it has
                // already been reported even when the unhold then fails.
                CallService.OnCallUnheld(Call.Id);

                try
                {
                    await Call.OnUnheld();
                }
                catch (Exception e)
                {
                    LogError(e, "Unholding the call failed. Disconnecting");
                    // A failed unhold skips the ICE check below and disconnects instead of staying
                    // in Connected.
                    return MonoTransition.ToDisconnecting();
                }
            }

            // Checked on every entry, so a connection that broke while the call was in another
            // state still moves to Repair right after arrival.
            return Call.IsIceConnectionBroken() ? MonoTransition.ToRepair() : MonoTransition.Empty;
        }

        private Task<ITransition<MonoState>> HandleCallStateChanged(CallStateChangedEvent callStateChangedEvent)
        {
            LogInfo($"Call state changed: {callStateChangedEvent.State} (Call {callStateChangedEvent.CallId})");

            // Capabilities are copied from every state event before the switch, so events that
            // cause no transition still update them.
            Call.Capabilities = callStateChangedEvent.Capabilities;

            switch (callStateChangedEvent.State)
            {
                // Unknown, idle, disconnected and failed all end the call the same way; held
                // moves to on hold without any local hold request.
                case CallState.Unknown:
                case CallState.Idle:
                    return Task.FromResult(MonoTransition.ToIdle());

                case CallState.OnHold:
                    return Task.FromResult(MonoTransition.ToOnHold());

                case CallState.Disconnected:
                    return Task.FromResult(MonoTransition.ToIdle());

                case CallState.Failed:
                    return Task.FromResult(MonoTransition.ToIdle());

                // Connected, Busy and any other state leave the call in Connected.
                default:
                    return Task.FromResult(MonoTransition.Empty);
            }
        }

        private Task<ITransition<MonoState>> HandleCallConnectionStateChanged(IceConnectionState iceConnectionState)
        {
            // Only Disconnected and Failed ICE states start a repair; every other ICE state is
            // ignored here.
            if (iceConnectionState == IceConnectionState.Disconnected ||
                iceConnectionState == IceConnectionState.Failed)
            {
                return Task.FromResult(MonoTransition.ToRepair());
            }

            return Task.FromResult(MonoTransition.Empty);
        }

        private Task<ITransition<MonoState>> HandleRedirect(RedirectEventArgs redirectEventArgs)
        {
            try
            {
                LogInfo(
                    $"Initiating Blind Transfer of call '{redirectEventArgs.CallId}' to '{redirectEventArgs.TargetPhoneNumber}'");

                // The transfer is started but not awaited, so the method returns Empty at once and
                // the state does not change because of the redirect. The outcome is only logged
                // from the continuation.
                ApiClient.BlindTransferAsync(redirectEventArgs.CallId, redirectEventArgs.TargetPhoneNumber)
                    .ContinueWith(task =>
                    {
                        // Only completion and fault are logged; a cancelled transfer task logs
                        // nothing.
                        switch (task.Status)
                        {
                            case TaskStatus.RanToCompletion:
                                LogInfo(
                                    $"Blind Transfer of call '{redirectEventArgs.CallId}' to '{redirectEventArgs.TargetPhoneNumber}' Api call finished");
                                break;

                            case TaskStatus.Faulted:
                                LogError(task.Exception.GetBaseException());
                                break;
                        }
                    });
            }
            catch (Exception e)
            {
                LogError(e);
            }

            return Task.FromResult(MonoTransition.Empty);
        }

        private ITransition<MonoState> HandleAudioStreamStateChanged()
        {
            // If Call is null, the state is null, the log shows an empty value, and the flag
            // passed below is false.
            var callStreamState = Call?.AudioStreamState;

            LogInfo($"Audio stream state changed to '{callStreamState}'");

            // The flag is true only for Failed or Failing, so every other stream state passes
            // false with the same message code.
            CallService.SetMessage(callStreamState == CallStreamState.Failed || callStreamState == CallStreamState.Failing,
                MessageCode.NetworkDisturbed_no_audio);

            return MonoTransition.Empty;
        }
    }
}
