/*
 * Handles events while the line is in service. Inbound signalling (call state changes, VoIP
 * pushes, early SDP), dial requests and outbound call creation move the machine to processing. Hub
 * reconnection with the hub down, an OutOfService softphone state, a service stop or a reopen
 * request move it out. A reopen that is pending on entry is queued as a ReopenSoftphone event,
 * which HandleAsync then handles by closing the softphone through the API and moving to opening.
 * Dialling requires a live event hub and microphone permission, and events that match no case
 * return MultiTransition.Empty.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;
using CallStateChangedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.CallStateChangedEvent;
using CallState = SoldeTor.Utility.Server.Models.CallState;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal class LineInMultiHandler : MultiStateHandlerBase
    {
        public LineInMultiHandler(IDependencyContainer dependencies) : base(dependencies, MultiState.LineInService)
        {
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            // OnEnterAsync itself only returns Empty, so the reopen goes through the queue and is
            // handled later by TryToOpening.
            if (CallService.IsReopenSoftphonePending)
            {
                LogSoftphone.Info("Reopen Softphone is pending");
                CallService.AddEventToQueue(StateMachineEvents.EventNames.ReopenSoftphone);
            }

            return Task.FromResult(MultiTransition.Empty);
        }

        public override Task<ITransition<MultiState>> HandleAsync(StateMachineEvents.EventNames eventName, object param)
        {
            switch (eventName)
            {
                case StateMachineEvents.EventNames.CallStateChanged:
                case StateMachineEvents.EventNames.OnIncomingVoipPush:
                case StateMachineEvents.EventNames.EarlySdpReceived:
                    return TrySignalAsync(param);

                case StateMachineEvents.EventNames.Dial:
                    return TryDialAsync(param);

                case StateMachineEvents.EventNames.OutboundCallCreated:
                    // An OutboundCallCreated event with any other param type breaks out and
                    // returns Empty.
                    if (param is OutboundCallCreatedEvent outboundCallCreatedEvent)
                    {
                        return MultiTransition.ToProcessingAsync(outboundCallCreatedEvent);
                    }
                    break;

                case StateMachineEvents.EventNames.EventHubReconnecting:
                    // EventHubReconnecting leaves the state only if the hub reports that it is not
                    // connected.
                    return TryToLineOutOfServiceAsync();

                case StateMachineEvents.EventNames.SoftphoneStateChanged:
                    return TryToLineOutOfServiceAsync(param);

                case StateMachineEvents.EventNames.CallServiceStopped:
                    return TryToNotInService();

                case StateMachineEvents.EventNames.ReopenSoftphone:
                    return TryToOpening();
            }

            return Task.FromResult(MultiTransition.Empty);
        }

        internal virtual Task<ITransition<MultiState>> TryToNotInService()
            => MultiTransition.ToNotInServiceAsync();

        /// <summary>
        /// Errors from closing the softphone are logged and ignored, so the transition to opening
        /// happens whether or not the close succeeded.
        /// </summary>
        internal virtual async Task<ITransition<MultiState>> TryToOpening()
        {
            try
            {
                await ApiClient.ApiCloseSoftphone();
            }
            catch (Exception e)
            {
                LogSoftphone.Error(e);
            }

            return MultiTransition.ToSoftphoneOpening();
        }

        internal virtual Task<ITransition<MultiState>> TryToLineOutOfServiceAsync()
        {
            if (!EventHub.IsHubConnected)
            {
                return MultiTransition.ToLineOutOfServiceAsync();
            }

            return Task.FromResult(MultiTransition.Empty);
        }

        /// <summary>
        /// Accepts either the event dto or a raw SoftphoneState. Any other value, including null,
        /// throws ArgumentNullException.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> TryToLineOutOfServiceAsync(object o)
            => o switch
            {
                SoftphoneStateChangedEventDto dto
                    => Task.FromResult(TryToLineOutOfService(dto.SoftphoneState)),
                SoftphoneState state
                    => Task.FromResult(TryToLineOutOfService(state)),
                _
                    => throw new ArgumentNullException(nameof(o)),
            };

        internal virtual ITransition<MultiState> TryToLineOutOfService(SoftphoneState state)
        {
            // Only OutOfService leaves the state; InService and any other value keep the line in
            // service.
            if (state != SoftphoneState.OutOfService)
            {
                return MultiTransition.Empty;
            }

            return MultiTransition.ToLineOutOfService();
        }

        internal virtual Task<ITransition<MultiState>> TryDialAsync(object param)
        {
            // A param that is not a string becomes null, and the string overload then rejects it.
            return TryDialAsync(param as string);
        }

        internal virtual async Task<ITransition<MultiState>> TryDialAsync(string number)
        {
            const string source = nameof(TryDialAsync);

            // Null, empty and whitespace-only numbers are all rejected.
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            if (!EventHub.IsAlive)
            {
                // With the hub not alive, the hub is started and the same Dial event is queued
                // again with its number. For example, Dial "123" is re-queued as Dial "123", and
                // the machine moves to not-in-service.
                await EventHub.StartAsync(true);
                CallService.AddEventToQueue(StateMachineEvents.EventNames.Dial, number);
                return MultiTransition.ToNotInService();
            }

            try
            {
                // A false permission result and an exception both fall through to the NoMicrophone
                // error transition below.
                if (await CallService.ExpectMicrophonePermissionAsync(true, source))
                {
                    return MultiTransition.ToProcessing(number);
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Error(e);
            }

            return await MultiTransition.ToErrorAsync(ErrorMultiStateParam.NoMicrophone());
        }

        /// <summary>
        /// Dispatches on the runtime type of the event param. Call state events and early SDP go
        /// through TrySignal, push dtos go through the dto overload, and any other type throws
        /// ArgumentException naming that type.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> TrySignalAsync(object o)
            => o switch
            {
                CallStateChangedEvent evt
                    => Task.FromResult(TrySignal(evt)),
                EarlySdpReceivedEvent evt
                    => Task.FromResult(TrySignal(evt)),
                CallSignallingPushDto dto
                    => Task.FromResult(TrySignalAsync(dto)),
                _
                    => throw new ArgumentException(
                        $"{nameof(TrySignalAsync)} called with invalid parameter type ({o.GetType()})"),
            };

        internal virtual ITransition<MultiState> TrySignal(CallStateChangedEvent evt)
        {
            // Only the Signalling state starts inbound processing; call state events in any other
            // state are ignored.
            if (evt.State != CallState.Signalling)
            {
                return MultiTransition.Empty;
            }

            return MultiTransition.ToProcessing(new InboundCallCreatedParam
            {
                CallId = evt.CallId,
                Capabilities = evt.Capabilities
            });
        }

        /// <summary>
        /// The push carries the caller number and display name, which are copied into the param;
        /// the hub event path sets only the call id and capabilities.
        /// </summary>
        internal virtual ITransition<MultiState> TrySignalAsync(CallSignallingPushDto dto)
        {
            return MultiTransition.ToProcessing(new InboundCallCreatedParam
            {
                CallId = dto.CallId,
                Number = dto.CallerNumber,
                PartnerName = dto.CallPartnerDisplayName,
                // When a call push is received we don't know what type of call it is,
                // so we assume that it's one that supports all operations.
                Capabilities =
                    CallCapability.CanRedirect |
                    CallCapability.CanDrop,
            });
        }

        internal virtual ITransition<MultiState> TrySignal(EarlySdpReceivedEvent evt)
        {
            // The early SDP event itself is passed on as the processing parameter.
            return MultiTransition.ToProcessing(evt);
        }
    }
}
