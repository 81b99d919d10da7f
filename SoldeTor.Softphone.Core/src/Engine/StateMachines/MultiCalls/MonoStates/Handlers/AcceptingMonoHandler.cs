/*
 * Takes one inbound call from the user's answer through the Accepting state. On entry it fires the
 * accept request to the server without waiting for it, then collects the remote SDP, the STUN/TURN
 * servers and local-media readiness from whichever inputs arrive first: AcceptingArgs,
 * InboundCallInitialized or LocalMediaCreated. The private fields hold that partial progress
 * between events, and OnEnterAsync resets them. TryInitializeInboundCall can therefore be re-run
 * until every precondition is met; it then creates the call connection, builds the local SDP
 * answer and sends it back to the server. Accept failures come back later as queued events, and
 * the 60-second timeout or server call-state events end the state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using Refit;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    internal class AcceptingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        private string _remoteSdp;
        private string _localSdp;
        private Exception _initInboundError;
        private StunTurnServerDto[] _stunTurnServers;
        /// <summary>
        /// Set once the call connection exists, whether this handler created it or AcceptingArgs
        /// reported it; it stops the connection being created twice.
        /// </summary>
        private bool _callConnectionCreated;
        /// <summary>
        /// Guid.Empty means no InboundCallInitialized event has arrived yet, so there is nothing to
        /// address the WebRTC answer to and it is not sent.
        /// </summary>
        private Guid _inboundCallInitializedEventId = Guid.Empty;
        public AcceptingMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(
                dependencies, call, MonoState.Accepting, TimeSpan.FromSeconds(60), EventNames.AcceptingStateTimeOut)
        {
        }

        #region State Handler Methods

        protected internal override Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object o)
        {
            // Only entry from Signaling is valid; any other previous state goes straight to Error
            // without sending the accept request.
            if (previous != MonoState.Signaling)
            {
                this.LogInfo($"Unexpected transition from {previous} to {State}");
                return Task.FromResult<ITransition<MonoState>>(MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)));
            }
            CallService.AddLogEntry("User accepted the call", Call?.Id);

            // Clears progress from an earlier visit to this state, so a stale SDP, error or
            // connection flag is not reused for this call.
            _remoteSdp = null;
            _localSdp = null;
            _initInboundError = null;
            _stunTurnServers = null;
            _callConnectionCreated = false;
            _inboundCallInitializedEventId = Guid.Empty;
            // Not awaited: the continuation runs only if the request faults. It reports back
            // through queued events, because OnEnterAsync has already returned its transition by
            // then.
            ApiClient.AcceptApiAsync(Call.Id)
                .ContinueWith(HandleExceptionByAcceptCall, TaskContinuationOptions.OnlyOnFaulted);

            // With AcceptingArgs the SDP, servers and connection flag are known at entry, so
            // initialization is tried at once; otherwise the state waits for the events that
            // supply them.
            if (o is AcceptingArgs args)
            {
                _remoteSdp = args.RemoteSdp;
                _stunTurnServers = args.StunTurnServers;
                _callConnectionCreated = args.CallConnectionCreated;
                return TryInitializeInboundCall();
            }

            return Task.FromResult<ITransition<MonoState>>(MonoTransition.Empty);
        }

        /// <summary>
        /// Overrides the base dispatcher directly; unmatched events, and matched cases that break
        /// out of the switch, end in HandleInvalidEvent.
        /// </summary>
        public override async Task<ITransition<MonoState>> HandleAsync(EventNames eventName, object param)
        {
            {
                this.LogInfo($"{nameof(HandleAsync)} in State: {State} with event: {eventName}");
                switch (eventName)
                {
                    //from us
                    case EventNames.CallStateChanged: return HandleCallStateChanged(param);
                    case EventNames.LocalMediaCreated: return await TryInitializeInboundCall();
                    case EventNames.InboundCallInitialized:
                        return await HandleIncomingCallInitialized(param);
                    case EventNames.OutboundCallInitialized:
                        // The timeout is stopped before any parameter check, so even a bad
                        // parameter that throws leaves it stopped.
                        TimeOut.Stop();
                        if (!(param is OutboundCallInitializedEvent confirmation))
                        {
                            throw new ArgumentException(nameof(param));
                        }

                        return MonoTransition.ToDialing(confirmation);

                    // The when guard sends an SdpReceived carrying any other parameter type to
                    // HandleInvalidEvent.
                    case EventNames.SdpReceived when param is SdpReceivedEvent sdpReceivedEvent:
                        // Only local SDP processing is awaited; the server confirmation result
                        // comes back later as SdpFromXccProcessingFailed or
                        // SdpFromXccProcessingSucceed.
                        await HandleSdpReceived(sdpReceivedEvent);

                        return MonoTransition.Empty;

                    case EventNames.SdpFromXccProcessingFailed:
                        // The as cast yields null when the parameter is not an
                        // ErrorMonoStateParam.
                        return MonoTransition.ToError(param as ErrorMonoStateParam);

                    case EventNames.SdpFromXccProcessingSucceed:
                        return MonoTransition.Empty;

                    // Queued by HandleExceptionByAcceptCall when the server reports
                    // CallAlreadyAccepted.
                    case EventNames.AcceptingAlreadyAccepted:
                        return MonoTransition.ToIdle();

                    //from user
                    case EventNames.DisconnectingCall:
                        return MonoTransition.ToDisconnecting();

                    case EventNames.AcceptingFailed:
                        return MonoTransition.ToDisconnecting();

                    case EventNames.CallNotFound:
                        return MonoTransition.ToIdle();

                    case EventNames.AcceptingStateTimeOut:
                        // Uses the override below, which adds MonoTransition.Empty as the third
                        // transition.
                        return HandleTimeOut(param as StateMachineEvents.StateTimeoutEventArgs,
                            MonoTransition.ToIdle());

                    //from us
                    case EventNames.CallPartnerChanged:
                        if (param is CallPartnerChangedEvent partnerChangedEvent)
                        {
                            return HandleCallPartnerChanged(partnerChangedEvent);
                        }
                        else if (!(param is CallPartnerChangedEvent))
                        {
                            // Any parameter that is not a CallPartnerChangedEvent ends here with
                            // an exception.
                            throw new InvalidEventParameterException<MonoState>(
                                eventName, param, State, typeof(CallPartnerChangedEvent));
                        }
                        break;

                    case EventNames.AudioStreamStateChanged:
                        {
                            return HandleAudioStreamStateChanged();
                        }

                    case EventNames.CallConnectionStateChanged:
                        // ICE connection changes are acknowledged without a transition; any other
                        // parameter falls through to HandleInvalidEvent.
                        if (param is IceConnectionStateChangedEventArgs)
                        {
                            return MonoTransition.Empty;
                        }

                        break;

                    case EventNames.MediaConnectionCancelled:
                        return await HandleMediaConnectionCancelled(false);

                    //from us
                    case EventNames.DisposeCall:
                        return MonoTransition.ToIdle();

                    case EventNames.CallInWrongStateOnServer:
                        return MonoTransition.ToIdle();

                    case EventNames.EventHubReconnecting:
                        // An event hub reconnect while still accepting aborts the call, which is
                        // not yet connected.
                        return await MonoTransition.ToErrorAsync(
                            ErrorMonoStateParam.AbortNotConnectedCall(Call.Id));
                }

                return HandleInvalidEvent(eventName);
            }
        }

        /// <summary>
        /// Implemented so that class is not abstract. But it is not used since there is an overwritten <see cref="HandleAsync"/> method,
        /// that can handle all required events.
        /// </summary>
        protected internal override Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
        {
            throw new NotSupportedException();
        }

        protected internal override ITransition<MonoState> HandleTimeOut(
            StateMachineEvents.StateTimeoutEventArgs args, ITransition<MonoState> transition)
        {
            // Forwards to the three-argument base overload, passing MonoTransition.Empty as the
            // extra transition.
            return HandleTimeOut(args, transition, MonoTransition.Empty);
        }

        #endregion

        #region Call specific API method invoker

        /// <summary>
        /// Passes 2 to RunInRetry. The exception is logged and then rethrown, so
        /// HandleCallConnectionCreated can turn the failure into an API error transition.
        /// </summary>
        private async Task SendWebRtcAnswerAsync(Guid eventId, Guid callId, string sdp, string error)
        {
            this.LogInfo($"Calling " + nameof(SendWebRtcAnswerAsync));
            try
            {
                await RunInRetry(
                    async () =>
                    {
                        this.LogInfo(
                            $"Trying to call " + nameof(SendWebRtcAnswerAsync) + " with " +
                            (string.IsNullOrEmpty(error) ? "OK" : "ERROR"));
                        await ApiClient.SendWebRtcAnswerAsync(eventId, callId, sdp, error);
                        this.LogInfo($"Call to " + nameof(SendWebRtcAnswerAsync) + " finished");
                        return true;
                    }, 2);
            }
            catch (Exception e)
            {
                LogError(e);
                throw;
            }
        }
        private ITransition<MonoState> HandleCallStateChanged(object param)
        {
            // The timeout is stopped for every CallStateChanged, even one that leaves the state
            // unchanged.
            TimeOut.Stop();

            if (param is CallStateChangedEvent confirmation)
            {
                // Capabilities are taken from any CallStateChangedEvent; only Connected and
                // Disconnected cause a transition, and other states keep Accepting.
                Call.Capabilities = confirmation.Capabilities;
                switch (confirmation.State)
                {
                    case CallState.Connected: return MonoTransition.ToConnected();
                    case CallState.Disconnected: return MonoTransition.ToIdle();
                }
            }
            return MonoTransition.Empty;
        }

        private Task<ITransition<MonoState>> HandleIncomingCallInitialized(object param)
        {
            var confirmation = param as InboundCallInitializedEvent;
            if (confirmation == null)
            {
                // A missing or wrongly typed parameter throws instead of transitioning.
                throw new ArgumentException(nameof(InboundCallInitializedEvent));
            }

            // Stores the servers, remote SDP and event id from the server, then retries
            // initialization with them.
            _stunTurnServers = confirmation.StunTurnServers.ToArray();
            _remoteSdp = confirmation.SdpDataXcc;
            _inboundCallInitializedEventId = confirmation.EventGuid;
            return TryInitializeInboundCall();
        }

        private async Task<ITransition<MonoState>> TryInitializeInboundCall()
        {
            try
            {
                // Needs all three: no connection yet, local media created, and servers known.
                // Example: if InboundCallInitialized arrives before local media exists, this is
                // skipped and Empty is returned; the later LocalMediaCreated event calls this
                // again and creates the connection.
                if (!_callConnectionCreated && CallService.IsLocalMediaCreated && _stunTurnServers != null)
                {
                    TimeOut.Stop();

                    // If microphone permission is refused, the state goes to Error and no
                    // connection is created.
                    if (!await CallService.WaitForMicroPermissionAsync())
                        return await MonoTransition.ToErrorAsync(ErrorMonoStateParam.NoMicrophone(Call.Id));
                    this.LogInfo($"Calling {nameof(CallService.WaitForActivatedAudioSessionAsync)}");
                    await CallService.WaitForActivatedAudioSessionAsync();
                    this.LogInfo($"Calling {nameof(CallService.CreateCallConnectionAsync)}");
                    await CallService.CreateCallConnectionAsync(Call, _stunTurnServers);
                    // Set only after creation succeeds, so a throw above leaves it false and a
                    // later event can try again.
                    _callConnectionCreated = true;
                    this.LogInfo($"{nameof(_callConnectionCreated)} = {_callConnectionCreated}");
                }

                // Also true when the connection was made on an earlier pass or reported by
                // AcceptingArgs.
                if (_callConnectionCreated)
                {
                    return await HandleCallConnectionCreated();
                }
            }
            catch (Exception e)
            {
                LogError(e, $"{nameof(TryInitializeInboundCall)} failed");
                // Any failure during initialization, including in HandleCallConnectionCreated,
                // leads to Error with the show-error-and-disconnect parameter.
                return MonoTransition.ToError(GetErrorParam_ShowErrorAndDisconnect());
            }

            return MonoTransition.Empty;
        }

        private async Task<ITransition<MonoState>> HandleCallConnectionCreated()
        {
            if (!_callConnectionCreated)
            {
                return MonoTransition.Empty;
            }

            // The local answer is built once per visit: it needs a remote SDP and is skipped when
            // a local SDP already exists. A failure is stored instead of thrown, so it can be
            // reported to the server.
            if (!string.IsNullOrEmpty(_remoteSdp) && string.IsNullOrEmpty(_localSdp))
            {
                try
                {
                    this.LogInfo($"Calling {nameof(Call.OnInitInboundAsync)}");
                    _initInboundError = null;
                    _localSdp = await Call.OnInitInboundAsync(_remoteSdp);
                    this.LogInfo($"{nameof(_localSdp)} created");
                }
                catch (Exception e)
                {
                    LogError(e);
                    _initInboundError = e.GetBaseException();
                }
            }

            // When the state was entered through AcceptingArgs without an InboundCallInitialized
            // event id, the SDP may be built here but is not sent.
            if (_inboundCallInitializedEventId != Guid.Empty)
            {
                // Exactly one of SDP or error is normally set. Example: OnInitInboundAsync throws
                // "x", _localSdp stays null, "x" is sent as the error, and the state then goes to
                // Error and disconnects.
                if (!String.IsNullOrEmpty(_localSdp) || _initInboundError != null)
                {
                    string mediaConnectionError = _initInboundError?.Message;
                    try
                    {
                        await SendWebRtcAnswerAsync(_inboundCallInitializedEventId, Call.Id, _localSdp,
                            mediaConnectionError);
                    }
                    catch (Exception)
                    {
                        // If the answer cannot be delivered, the state goes to Error with an API
                        // error code, whether or not local SDP creation failed.
                        return MonoTransition.ToError(GetErrorParam_ApiError());
                    }

                    if (!String.IsNullOrEmpty(mediaConnectionError))
                    {
                        return MonoTransition.ToError(GetErrorParam_ShowErrorAndDisconnect());
                    }
                }
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Runs only for a faulted accept request. CallAlreadyAccepted queues
        /// AcceptingAlreadyAccepted (to Idle), ExceptionCallNotFound queues CallNotFound (to Idle),
        /// and anything else queues AcceptingFailed (to Disconnecting).
        /// </summary>
        private void HandleExceptionByAcceptCall(Task callAcceptTask)
        {
            LogError(callAcceptTask.Exception);
            if (callAcceptTask.Exception?.GetBaseException() is ValidationApiException validationApiException)
            {
                if (validationApiException.Content?.Detail == "CallAlreadyAccepted")
                {
                    CallService.AddEventToQueue(
                        EventNames.AcceptingAlreadyAccepted, new CallEvent {CallId = Call.Id});
                    return;
                }
            }

            if (callAcceptTask.Exception?.GetBaseException() is ExceptionCallNotFound)
            {
                CallService.AddEventToQueue(EventNames.CallNotFound, new CallEvent {CallId = Call.Id});
                return;
            }

            CallService.AddEventToQueue(EventNames.AcceptingFailed,
                new AcceptingFailedEventArgs {CallId = Call.Id});
        }

        internal virtual ITransition<MonoState> ToTimeOutError()
        {
            // Builds an error with a media UDP timeout code, a 5-second retry interval, MaxRetry
            // 1, an action that always reports success, and Disconnecting as the success
            // transition.
            return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
            {
                IntervalToRetry = TimeSpan.FromSeconds(5),
                ErrorCode = MessageCode.WebRtcMediaUdpTimeout,
                MaxRetry = 1,
                ActionToSuccess = (IErrorParam<MonoState> c) => { return Task.FromResult(true); },
                SuccessTransition = MonoTransition.ToDisconnecting()
            });
        }

        private async Task HandleSdpReceived(SdpReceivedEvent sdpReceivedParam)
        {
            // A local processing error is kept as a message and sent to the server as part of the
            // confirmation, rather than stopping the method.
            string error = null;
            try
            {
                await Call.OnReceiveSdpAsync(sdpReceivedParam.SdpDataXcc);
            }
            catch (Exception e)
            {
                LogError(e);
                error = e.Message;
            }

            // Not awaited. The continuation queues the failure event if the confirmation faulted,
            // returned an error parameter, or local processing had already failed; otherwise it
            // queues success.
            ConfirmSdpReceivedApi(sdpReceivedParam, error).ContinueWith((c) =>
            {
                if (c.IsFaulted || c.Result != null || error != null)
                {
                    CallService.AddEventToQueue(EventNames.SdpFromXccProcessingFailed,
                        GetErrorParam_ShowErrorAndDisconnect());
                    return;
                }

                CallService.AddEventToQueue(EventNames.SdpFromXccProcessingSucceed,
                    new CallEvent {CallId = Call.Id});
            });
        }

        /// <summary>
        /// Returns null on success and an ErrorMonoStateParam after a failed retry run, so callers
        /// check the result rather than catch.
        /// </summary>
        protected async Task<ErrorMonoStateParam> ConfirmSdpReceivedApi(SdpReceivedEvent sdpReceivedParam, string error)
        {
            try
            {
                await RunInRetry(
                    async () =>
                    {
                        this.LogInfo(
                            $"Trying to call " + nameof(ConfirmSdpReceivedApi) + " with " +
                            (string.IsNullOrEmpty(error) ? "OK" : "ERROR"));
                        await ApiClient.ConfirmSdpReceivedApi(sdpReceivedParam, error);
                        this.LogInfo($"Call to " + nameof(ConfirmSdpReceivedApi) + " finished");
                        return true;
                    }, 2);
                return null;
            }
            catch (Exception e)
            {
                LogError(e);
                return new ErrorMonoStateParam(Call.Id) {ErrorCode = MessageCode.WebRtcMediaServerApiError};
            }
        }

        protected async Task<ITransition<MonoState>> SendWebRtcOfferAsync(
            Guid outboundCallInitializedEventId, string sdp, string error)
        {
            try
            {
                // Passes 1 to RunInRetry, unlike the answer and confirmation calls, which pass 2;
                // on failure it returns an Error transition instead of throwing.
                await RunInRetry(
                    async () =>
                    {
                        this.LogInfo(
                            $"Trying to call " + nameof(SendWebRtcOfferAsync) + " with " +
                            (string.IsNullOrEmpty(error) ? "OK" : "ERROR"));
                        await ApiClient.SendWebRtcOfferAsync(this.Call.Id, outboundCallInitializedEventId, sdp,
                            error);
                        this.LogInfo($"Call to " + nameof(SendWebRtcOfferAsync) + " finished");
                        return true;
                    }, 1);
                return MonoTransition.Empty;
            }
            catch (Exception e)
            {
                LogError(e);
                return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
                {
                    ErrorCode = MessageCode.WebRtcMediaServerApiError
                });
            }
        }

        #endregion

        /// <summary>
        /// Only logs the call's current stream and ICE state; the transition is always Empty.
        /// </summary>
        private ITransition<MonoState> HandleAudioStreamStateChanged()
        {
            Guid? callId = Call?.Id;
            CallStreamState? callStreamState = Call?.AudioStreamState;
            IceConnectionState? iceConnectionState = Call?.IceConnectionState;
            this.LogInfo($"Call {callId}: {nameof(Call.AudioStreamState)} changed to '{callStreamState}', {nameof(Call.IceConnectionState)} is '{iceConnectionState}'");
            return MonoTransition.Empty;
        }

        private ErrorMonoStateParam GetErrorParam_ApiError()
        {
            return new ErrorMonoStateParam(Call.Id) {ErrorCode = MessageCode.WebRtcMediaServerApiError};
        }

        /// <summary>
        /// Both the success and failure transitions lead to Disconnecting after a 3-second
        /// interval, with an action that always reports success.
        /// </summary>
        private ErrorMonoStateParam GetErrorParam_ShowErrorAndDisconnect()
        {
            return new ErrorMonoStateParam(Call.Id)
            {
                SuccessTransition = MonoTransition.ToDisconnecting(),
                FailedTransition = MonoTransition.ToDisconnecting(),
                IntervalToRetry = TimeSpan.FromSeconds(3),
                ErrorCode = MessageCode.WebRtcMediaServerApiError,
                ActionToSuccess = (m) => { return Task.FromResult(true); }
            };
        }
    }
}
