/*
 * Drives an outbound call through the Dialing state until both server signalling and media
 * negotiation allow Connected. The call connection is created only after two things are present:
 * the outbound-call-initialized data (STUN/TURN servers and event id) and local media. Whichever
 * of these arrives last triggers TryCreateCallConnection, which creates the connection, sends the
 * WebRTC offer and starts the one-minute dialing timeout. Connected needs both the server's
 * Connected call state and a successful processing of the SDP from XCC; two flags let either
 * arrive first. The SDP outcome comes back as queued SdpFromXccProcessingSucceed or
 * SdpFromXccProcessingFailed events. Exit stops sound detection and the outgoing ringtone.
 */
using System;
using System.Collections.Generic;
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
    internal class DialingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// Set by any CallStateChanged event; a media cancellation with no server signalling yet is
        /// treated as a call that cannot connect.
        /// </summary>
        private bool _hasSignallingFromServer;
        /// <summary>
        /// Together with _isCallStateConnected, this gates Connected: the transition happens only
        /// when both flags are true, in either order.
        /// </summary>
        private bool _isSdpFromXccProcessed;
        private bool _isCallStateConnected;
        private bool _isCallInitializedOnServer;
        /// <summary>
        /// Keeps the connection from being created twice when both OutboundCallInitialized and
        /// LocalMediaCreated pass the guard in TryCreateCallConnection.
        /// </summary>
        private bool _callConnectionCreated;
        /// <summary>
        /// Guid.Empty means no initialized event has been received yet; TryCreateCallConnection
        /// requires a non-empty id.
        /// </summary>
        private Guid _outboundCallInitializedEventId;
        private List<StunTurnServerDto> _stunTurnServers;

        public DialingMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(dependencies, call, MonoState.Dialing, TimeSpan.FromMinutes(1), DialingStateTimeout)
        {
        }

        /// <summary>
        /// Per-entry flags are cleared first, so data from an earlier dialing attempt cannot
        /// satisfy the guard in TryCreateCallConnection.
        /// </summary>
        protected internal override Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object param)
        {
            _hasSignallingFromServer = false;
            _isCallInitializedOnServer = false;
            _callConnectionCreated = false;
            _stunTurnServers = null;
            _outboundCallInitializedEventId = Guid.Empty;
            // If the state was entered with the initialized event as its parameter, that event is
            // handled at once instead of waiting for a separate event.
            if (param is OutboundCallInitializedEvent outboundCallInitializedEvent)
            {
                return HandleOutboundCallInitialized(outboundCallInitializedEvent);
            }

            return Task.FromResult(MonoTransition.Empty);
        }

        protected internal override async Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case CallStateChanged:
                    var callStateChangedEvent = param as CallStateChangedEvent;
                    if (callStateChangedEvent == null) throw new ArgumentException(nameof(param));
                    return HandleCallStateChanged(callStateChangedEvent);
                case SdpReceived:
                    var sdpReceivedEvent = param as SdpReceivedEvent;
                    if (sdpReceivedEvent == null) throw new ArgumentException();
                    // SDP processing reports its outcome later through queued events, so this case
                    // always returns Empty.
                    await HandleSdpReceived(sdpReceivedEvent);
                    return MonoTransition.Empty;
                case OutboundCallInitialized:
                    var outboundCallInitializedEvent = param as OutboundCallInitializedEvent;
                    if (outboundCallInitializedEvent == null) throw new ArgumentException(nameof(param));
                    return await HandleOutboundCallInitialized(outboundCallInitializedEvent);

                case EventNames.MicrophonePermissionFailed:
                    // The no-microphone error is given Disconnecting as its success transition, so
                    // the call is ended after the error is handled.
                    var errorMonoStateParam = ErrorMonoStateParam.NoMicrophone(Call.Id);
                    errorMonoStateParam.SuccessTransition = MonoTransition.ToDisconnecting();
                    return MonoTransition.ToError(errorMonoStateParam);

                case OutboundCallFailed:
                    if (param is OutboundCallFailedEvent callFailedEvent)
                    {
                        return await HandleOutboundCallFailed(callFailedEvent);
                    }

                    // A parameter of the wrong type falls through to HandleInvalidEvent here,
                    // whereas CallPartnerChanged throws.
                    break;
                case LocalMediaCreated:
                    return await TryCreateCallConnection();

                case DisconnectingCall:
                    return MonoTransition.ToDisconnecting();

                case DialingStateTimeout:
                    // The as-cast passes null to HandleTimeOut if the parameter is not
                    // StateTimeoutEventArgs.
                    return HandleTimeOut(param as StateTimeoutEventArgs, ToTimeOutError());

                case SdpFromXccProcessingFailed:
                    // The parameter is the ErrorMonoStateParam queued by HandleSdpReceived.
                    return MonoTransition.ToError(param as ErrorMonoStateParam);

                case SdpFromXccProcessingSucceed:
                    // Example: if the Connected call state arrived earlier, _isCallStateConnected
                    // is true and this moves to Connected. Otherwise the state is unchanged until
                    // HandleCallStateChanged sees Connected.
                    _isSdpFromXccProcessed = true;
                    return _isCallStateConnected ? MonoTransition.ToConnected() : MonoTransition.Empty;

                case CallPartnerChanged:
                    if (param is CallPartnerChangedEvent callPartnerChangedEvent)
                        return HandleCallPartnerChanged(callPartnerChangedEvent);
                    
                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(CallPartnerChangedEvent));
                case MediaConnectionCancelled:
                    return await HandleMediaConnectionCancelled();
                
                case DisposeCall:
                    // fail safe.
                    return MonoTransition.ToIdle();

                case EventNames.CallConnectionStateChanged:
                    // ignored here even though this event should be nonexistent at this stage.
                    if (param is IceConnectionStateChangedEventArgs)
                        return MonoTransition.Empty;

                    break;

                case EventHubReconnecting:
                    // A reconnecting event hub aborts a call that has not reached Connected.
                    return await MonoTransition.ToErrorAsync(ErrorMonoStateParam.AbortNotConnectedCall(Call.Id));
            }

            return HandleInvalidEvent(eventName);
        }

        private ITransition<MonoState> HandleCallStateChanged(CallStateChangedEvent e)
        {
            _hasSignallingFromServer = true;
            // Reset on every state event, so only the latest server state counts toward the
            // Connected gate.
            _isCallStateConnected = false;

            Call.Capabilities = e.Capabilities;

            switch (e.State)
            {
                // Idle and Busy both lead to Busy, while Disconnected leads to the cannot-connect
                // error instead.
                case CallState.Idle:
                    LogInfo("------ Idle CALL EVENT ------");
                    return MonoTransition.ToBusy();
                case CallState.Busy:
                    LogInfo("------ Busy CALL EVENT ------");
                    return MonoTransition.ToBusy();
                case CallState.Disconnected:
                    LogInfo("------ Failed CALL EVENT ------");
                    return ToCallCannotConnectError();
                case CallState.Connected:
                    LogInfo("------ Connected CALL EVENT ------");
                    _isCallStateConnected = true;
                    if (_isSdpFromXccProcessed)
                    {
                        return MonoTransition.ToConnected();
                    }
                    return MonoTransition.Empty;
                default:
                    return MonoTransition.Empty;
            }
        }

        /// <summary>
        /// Applies the remote SDP and records any failure in error instead of throwing, so the
        /// confirmation API is always called, with null error on success. The continuation is not
        /// awaited, so the method returns once the SDP is applied, and the result arrives later as
        /// a queued event.
        /// </summary>
        private async Task HandleSdpReceived(SdpReceivedEvent sdpReceivedParam)
        {
            string error = null;

            try
            {
                LogInfo($"SdpReceivedEvent.EarlyMediaEnabled: {sdpReceivedParam.EarlyMediaEnabled}");

                Call.EarlyMediaEnabled = sdpReceivedParam.EarlyMediaEnabled;
                await Call.OnReceiveSdpAsync(sdpReceivedParam.SdpDataXcc);
            }
            catch (Exception e)
            {
                LogError(e);
                error = e.Message;
            }

            ConfirmSdpReceivedApi(sdpReceivedParam, error).ContinueWith(t =>
            {
                // Because of short-circuit evaluation, t.Result is read only when the task did not
                // fault. Any of the three failure signals takes the failure path.
                if (t.IsFaulted || t.Result != null || error != null)
                {
                    // Both success and failure lead to Disconnecting, and ActionToSuccess succeeds
                    // at once, so a failed SDP exchange always ends the call.
                    var errorMonoStateParam = new ErrorMonoStateParam(Call.Id)
                    {
                        SuccessTransition = MonoTransition.ToDisconnecting(),
                        FailedTransition = MonoTransition.ToDisconnecting(),
                        IntervalToRetry = TimeSpan.FromSeconds(3),
                        ErrorCode = MessageCode.ConnectionToCallPartnerFailed,
                        ActionToSuccess = e => Task.FromResult(true)
                    };

                    CallService.AddEventToQueue(SdpFromXccProcessingFailed, errorMonoStateParam);
                    return;
                }

                CallService.AddEventToQueue(SdpFromXccProcessingSucceed, new CallEvent
                {
                    CallId = Call.Id
                });
            });
        }

        private async Task<ITransition<MonoState>> HandleOutboundCallInitialized(
            OutboundCallInitializedEvent outboundCallParam)
        {
            _isCallInitializedOnServer = true;
            _stunTurnServers = outboundCallParam.StunTurnServers;
            _outboundCallInitializedEventId = outboundCallParam.EventGuid;

            // The ringtone starts as soon as the server confirms the call, even if connection
            // creation below still has to wait for local media.
            CallService.PlayOutgoingRingtone();

            return await TryCreateCallConnection();
        }

        private Task<ITransition<MonoState>> HandleOutboundCallFailed(OutboundCallFailedEvent ocfe) =>
            MonoTransition.ToErrorAsync(new ErrorMonoStateParam(Call.Id)
            {
                ErrorCode = MessageCode.Fatal,
                MaxRetry = 1,
                ActionToSuccess = e => Task.FromResult(true),
                IntervalToRetry = TimeSpan.FromSeconds(3),
                SuccessTransition = MonoTransition.ToIdle()
            });

        private async Task<ITransition<MonoState>> TryCreateCallConnection()
        {
            // Example: OutboundCallInitialized arrives while IsLocalMediaCreated is false, so
            // Empty is returned. The later LocalMediaCreated event finds all conditions true and
            // creates the connection.
            if (_isCallInitializedOnServer && _outboundCallInitializedEventId != Guid.Empty &&
                _callConnectionCreated == false && _stunTurnServers != null && CallService.IsLocalMediaCreated)
            {
                string sdp= null;
                string error = null;
                try
                {
                    if (!await CallService.WaitForMicroPermissionAsync())
                    {
                        // Denied permission goes to Error before any offer is sent, so the timeout
                        // is not started.
                        return await MonoTransition.ToErrorAsync(ErrorMonoStateParam.NoMicrophone(Call.Id));
                    }

                    await CallService.WaitForActivatedAudioSessionAsync();
                    
                    await CallService.CreateCallConnectionAsync(Call, _stunTurnServers);
                    
                    // Set before OnInitOutboundAsync, so a failure while building the offer does
                    // not allow a second creation.
                    _callConnectionCreated = true;
                    
                    sdp = await Call.OnInitOutboundAsync();
                }
                catch (Exception e)
                {
                    LogError(e);
                    error = e.Message;
                }

                // The offer call is made on both success and failure, carrying either the SDP or
                // the error message. The timeout starts whatever the offer result.
                var result = await SendWebRtcOfferAsync(sdp, error);
                TimeOut.Start();
                return result;
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Returns null on success and an error param when the retried call throws, so callers
        /// check the result and never see the exception. The retry count of 2 is passed to
        /// RunInRetry.
        /// </summary>
        protected async Task<ErrorMonoStateParam> ConfirmSdpReceivedApi(SdpReceivedEvent sdpReceivedParam,
            string error)
        {
            try
            {
                await RunInRetry(async () =>
                {
                    await ApiClient.ConfirmSdpReceivedApi(sdpReceivedParam, error);
                    return true;
                }, 2);

                return null;
            }
            catch (Exception e)
            {
                LogError(e);
                return new ErrorMonoStateParam(Call.Id) { ErrorCode = MessageCode.ConnectionToCallPartnerFailed };
            }
        }

        /// <summary>
        /// Returns Empty on success; an exception from the retried send becomes an Error transition
        /// with ConnectionToCallPartnerFailed.
        /// </summary>
        protected async Task<ITransition<MonoState>> SendWebRtcOfferAsync(string sdp, string error)
        {
            try
            {
                await RunInRetry(async () =>
                {
                    await ApiClient.SendWebRtcOfferAsync(Call.Id, _outboundCallInitializedEventId, sdp, error);
                    return true;
                }, 1);

                return MonoTransition.Empty;
            }
            catch (Exception e)
            {
                LogError(e);
                return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
                    { ErrorCode = MessageCode.ConnectionToCallPartnerFailed });
            }
        }

        /// <summary>
        /// Builds an Error transition with a three-second retry interval and
        /// ConnectionToCallPartnerFailed; no success transition or retry limit is set here.
        /// </summary>
        internal virtual ITransition<MonoState> ToApiError()
        {
            return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
            {
                IntervalToRetry = TimeSpan.FromSeconds(3),
                ErrorCode = MessageCode.ConnectionToCallPartnerFailed
            });
        }

        /// <summary>
        /// One retry with an action that succeeds at once, after which the call moves to
        /// Disconnecting.
        /// </summary>
        internal virtual ITransition<MonoState> ToTimeOutError()
        {
            return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
            {
                IntervalToRetry = TimeSpan.FromSeconds(3),
                ErrorCode = MessageCode.Call_timeout,
                MaxRetry = 1,
                ActionToSuccess = c => Task.FromResult(true),
                SuccessTransition = MonoTransition.ToDisconnecting()
            });
        }

        /// <summary>
        /// Same shape as the timeout error but with Call_cannot_connect; reached from a
        /// Disconnected call state or from media cancelled before any signalling.
        /// </summary>
        internal virtual ITransition<MonoState> ToCallCannotConnectError()
        {
            return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
            {
                IntervalToRetry = TimeSpan.FromSeconds(3),
                ErrorCode = MessageCode.Call_cannot_connect,
                MaxRetry = 1,
                ActionToSuccess = c => Task.FromResult(true),
                SuccessTransition = MonoTransition.ToDisconnecting()
            });
        }
 
        private async Task<ITransition<MonoState>> HandleMediaConnectionCancelled()
        {
            // The shared cancellation handling runs first; only then is the lack of server
            // signalling turned into an error.
            await HandleMediaConnectionCancelled(true);
            if (!_hasSignallingFromServer)
            {
                return ToCallCannotConnectError();
            }

            return MonoTransition.Empty;
        }

        public override Task ExitAsync()
        {
            // Runs on every exit whatever the next state, so sound detection and the outgoing
            // ringtone never outlast Dialing. Base exit logic runs last.
            Call.ShouldDetectSound = false; 
            CallService.StopOutgoingRingtone();
            return base.ExitAsync();
        }
    }
}
