/*
 * Runs one inbound call's Signaling phase, from creation until the user accepts or rejects it or
 * the call ends. Entry resets the per-entry fields, starts a background loop that polls the
 * server's call state every 10 seconds and, for early calls, starts a 2-second timer that
 * publishes an anonymous partner. STUN/TURN servers and the remote SDP arrive from the entry
 * parameter or from later events, and once local media exists TrySetupCallConnectionAsync uses
 * them to create the call connection and apply the SDP. Server queries never transition directly:
 * they enqueue events that come back through OnHandleAsync. ExitAsync stops the timer and cancels
 * the polling loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    /// <summary>
    /// Inherits a 60-second state timeout from the base class, which reports expiry as
    /// SignalingTimeoutReached.
    /// </summary>
    internal class SignalingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// The delay runs before each query, so the first poll happens 10 seconds after entry, not
        /// at entry.
        /// </summary>
        private static readonly TimeSpan PeriodicalCallStateCheckInterval = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan SignallingStateTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// If partner data has not arrived by then, the timer publishes an empty partner event.
        /// </summary>
        private static readonly TimeSpan DurationToWaitForPartnerNameOrNumber = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The servers and SDP are written by whichever source arrives: the entry parameter,
        /// EarlySdpReceived, GetCallFinished or InboundCallInitialized. A later source overwrites
        /// an earlier one, even with null.
        /// </summary>
        private StunTurnServerDto[] _stunTurnServers;
        /// <summary>
        /// Together with _earlySdpApplied, this makes connection creation and SDP application
        /// happen at most once per entry. Both flags are cleared in OnEnterAsync.
        /// </summary>
        private bool _callConnectionCreated;
        private string _earlySdp;
        private bool _earlySdpApplied;
        /// <summary>
        /// Holds the polling loop started on entry. The loop catches its own exceptions, so the
        /// task ends without a fault.
        /// </summary>
        private Task _periodicallyCheckCallStateTask;
        /// <summary>
        /// A new source is created on each entry, and ExitAsync cancels it to end that entry's
        /// polling loop.
        /// </summary>
        private CancellationTokenSource _cancelOnStateExit;

        /// <summary>
        /// Created once here and reused on every entry: started on entry for early calls, stopped
        /// by a CallPartnerChanged event or by exit.
        /// </summary>
        private IDelayedTask _timeOutForPartnerNameOrNumber;

        public SignalingMonoHandler(IDependencyContainer dependencies, ICall call)
            : base(dependencies, call, MonoState.Signaling, SignallingStateTimeout, EventNames.SignalingTimeoutReached)
        {
            // The event carries only the CallId, so the partner name, number and contact stay
            // unset, and the log text says the call is then shown as anonymous.
            _timeOutForPartnerNameOrNumber = DelayedTask.Init(DurationToWaitForPartnerNameOrNumber, () =>
            {
                LogInfo(
                "Call partner info is not delivered within a given timeout. " +
                "Firing empty CallPartnerChanged event to show the call as anonymous.");
                CallService.AddEventToQueue(EventNames.CallPartnerChanged, new CallPartnerChangedEvent
                {
                    CallId = Call.Id
                });
            });
        }

        #region enter and leave methods

        protected internal override async Task<ITransition<MonoState>> OnEnterAsync(MonoState previous, object param)
        {
            LogInfo($"{nameof(EnterAsync)} in State: {State} from State: {previous} with param: {param?.GetType().ToString() ?? "<null>"}");

            // Clears values left from an earlier visit, so a re-entry does not reuse an old SDP or
            // skip setup because of stale flags.
            _stunTurnServers = null;
            _callConnectionCreated = false;
            _earlySdp = null;
            _earlySdpApplied = false;

            // The polling loop starts before the parameter is processed. It therefore runs even
            // when the parameter handling leaves the state at once, until ExitAsync cancels it.
            _cancelOnStateExit = new CancellationTokenSource();
            _periodicallyCheckCallStateTask = CheckCallStatePeriodically(_cancelOnStateExit.Token);

            if (CallService.IsEarlyCall(Call))
            {
                _timeOutForPartnerNameOrNumber.Start();
            }

            // The entry parameter decides how much is already known. Known types carry servers or
            // SDP; null means nothing is known yet.
            switch (param)
            {
                case CallStateChangedEvent callStateChanged:
                    return Process(callStateChanged);
                case EarlySdpReceivedEvent sdpReceivedEvent:
                    return await Process(sdpReceivedEvent);
                case InboundCallCreatedParam inboundCallCreatedParam:
                    return await Process(inboundCallCreatedParam);
                // Re-entry after a failed accept keeps the data already held and does not query
                // the server.
                case AcceptingFailedEventArgs _:
                    return MonoTransition.Empty;
                case null:
                    // Not awaited: the state returns Empty at once, and the query's results arrive
                    // later as queued events.
                    InitializeFromServer();
                    return MonoTransition.Empty;
                default:
                    // Any other parameter type is rejected with an exception that names the
                    // accepted types.
                    throw new ArgumentException(
                        $"Argument is {param.GetType()} (expected: {typeof(CallStateChangedEvent)}, {typeof(EarlySdpReceivedEvent)}, {typeof(InboundCallCreatedParam)} or <null>)",
                        nameof(param));
            }
        }

        public override Task ExitAsync()
        {
            _timeOutForPartnerNameOrNumber.Stop();
            // Cancelling makes the pending Task.Delay throw OperationCanceledException, which ends
            // the loop. A query already in flight still completes, but its result is discarded by
            // the token check after it.
            _cancelOnStateExit.Cancel(); // Request to stop the task
            return base.ExitAsync();
        }

        #endregion

        #region messages, events, state change requests

        /// <summary>
        /// Events whose parameter has the wrong type throw InvalidEventParameterException, except
        /// GetCallFinished, SignalingTimeoutReached and CallConnectionStateChanged, which fall
        /// through to Empty. Unlisted events also return Empty.
        /// </summary>
        protected internal async override Task<ITransition<MonoState>> OnHandleAsync(EventNames eventName, object param)
        {
            LogInfo($"{nameof(HandleAsync)} in State: {State} with event: {eventName} and param: {param?.GetType().ToString() ?? "<null>"}");

            switch (eventName)
            {
                case EventNames.InboundCallInitialized:
                    if (param is InboundCallInitializedEvent inboundInitialize)
                    {
                        return await Process(inboundInitialize);
                    }

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(InboundCallInitializedEvent));

                case EventNames.CallStateChanged:
                    if (param is CallStateChangedEvent callStateChangedEvent)
                    {
                        return Process(callStateChangedEvent);
                    }
                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(CallStateChangedEvent));
                case EventNames.GetCallFinished:
                    if (param is GetCallFinishedEvent getCallFinishedEvent)
                    {
                        return await Process(getCallFinishedEvent);
                    }
                    break;
                case EventNames.LocalMediaCreated:
                    // Retries setup now that local media may exist. It still does nothing if no
                    // STUN/TURN servers are known yet.
                    return await TrySetupCallConnectionAsync();
                case EventNames.EarlySdpReceived:
                    if (param is EarlySdpReceivedEvent earlySdpReceivedEvent)
                    {
                        return await Process(earlySdpReceivedEvent);
                    }

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(EarlySdpReceivedEvent));
                case EventNames.UserAcceptedCall:
                    return HandleUserAcceptedCall();
                case EventNames.UserRejectedCall:
                    return MonoTransition.ToRejecting();
                case EventNames.MediaConnectionCancelled:
                    return await HandleMediaConnectionCancelled(false);
                // Shows the softphone view and moves to Error. The error's success transition is
                // Rejecting, so the call is rejected once the error is handled.
                case EventNames.MicrophonePermissionFailed:
                {
                    CallService.ShowSoftPhoneView(ShowViewType.DueToShowInfo, true);
                    ErrorMonoStateParam err = ErrorMonoStateParam.NoMicrophone(Call.Id);
                    err.SuccessTransition = MonoTransition.ToRejecting();

                    return MonoTransition.ToError(err);
                }
                case EventNames.CallServiceStopped:
                    return MonoTransition.ToIdle();

                // Raised by the polling loop when the server reports a state other than
                // Signalling, which is treated as the call being answered elsewhere.
                case EventNames.CallInWrongStateOnServer:
                    return CallAnsweredOnAnotherDevice();

                case EventNames.CallNotFound:
                    return MonoTransition.ToIdle();
                case EventNames.CallPartnerChanged:
                    if (param is CallPartnerChangedEvent partnerChanged)
                    {
                        // Stopping the timer keeps the anonymous fallback event from following
                        // real partner data.
                        _timeOutForPartnerNameOrNumber.Stop();
                        return HandleCallPartnerChanged(partnerChanged);
                    }

                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(CallPartnerChangedEvent));
                case EventNames.SignalingTimeoutReached:
                    if (param is StateTimeoutEventArgs stateTimeout)
                    {
                        // Delegates to the base timeout handling, with Idle offered as the target
                        // transition.
                        return HandleTimeOut(stateTimeout, MonoTransition.ToIdle());
                    }
                    break;
                case EventNames.CallConnectionStateChanged:
                    // ICE connection changes are ignored while the call is only signaling.
                    if (param is IceConnectionStateChangedEventArgs)
                    {
                        return MonoTransition.Empty;
                    }
                    break;
                case EventNames.Redirect:
                    if (param is RedirectEventArgs redirectEventArgs)
                    {
                        return Process(redirectEventArgs);
                    }
                    throw new InvalidEventParameterException<MonoState>(eventName, param, State,
                        typeof(RedirectEventArgs));

                // Losing the event hub connection aborts the unanswered call through the Error
                // state.
                case EventNames.EventHubReconnecting:
                {
                    return await MonoTransition.ToErrorAsync(ErrorMonoStateParam.AbortNotConnectedCall(Call.Id));
                }

                case EventNames.DisposeCall:
                    return MonoTransition.ToIdle();

                // These events are acknowledged and need no action in this state.
                case EventNames.CallConnectionCreated:
                case EventNames.AnyMonoStateStopped:
                case EventNames.CallStateChangedForMonoState:
                    return MonoTransition.Empty;
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Queries the call once and reports everything as queued events. A query exception is
        /// logged and leaves callDto null, so a failure is handled the same as a call the server
        /// does not know: a Disconnected CallStateChanged, which Process turns into Idle.
        /// </summary>
        private async Task InitializeFromServer()
        {
            CallInfo callDto = null;
            try
            {
                LogInfo("Query call state from server");
                callDto = await ApiClient.GetCallAsync(Call.Id);
            }
            catch (Exception e)
            {
                LogError(e, "Error while querying call state from server");
            }

            if (callDto == null)
            {
                LogInfo($"Call {Call.Id} was not found on the server");
                CallService.AddEventToQueue(EventNames.CallStateChanged, new CallStateChangedEvent()
                {
                    CallId = Call.Id,
                    State = CallState.Disconnected
                });
                return;
            }

            LogInfo($"Received Call {Call.Id} from server");
            // Execution continues after this event, so a partner event and GetCallFinished can
            // still be queued behind the Disconnected event.
            if (Call.State == MonoState.Signaling &&
                callDto.State != CallState.Signalling)
            {
                LogInfo($"Call state is not {CallState.Signalling}, but {callDto.State}");
                CallService.AddEventToQueue(EventNames.CallStateChanged, new CallStateChangedEvent()
                {
                    CallId = Call.Id,
                    State = CallState.Disconnected
                });
            }

            // A partner event is sent only when a number is present; a name without a number is
            // not published.
            if (!string.IsNullOrEmpty(callDto?.PartnerNumber))
            {
                CallService.AddEventToQueue(EventNames.CallPartnerChanged, new CallPartnerChangedEvent
                {
                    CallId = Call.Id,
                    PartnerName = callDto?.PartnerName,
                    PartnerNumber = callDto?.PartnerNumber,
                    ContactId = callDto?.PartnerContactId
                });
            }

            // Without both SDP and servers, setup waits for a later EarlySdpReceived or
            // InboundCallInitialized event to supply them.
            if (string.IsNullOrEmpty(callDto.SdpDataXcc) || callDto.StunTurnServers == null)
            {
                LogInfo("Defer setting up call connection, because SdpDataXcc or StunTurnServers is not available");
                return;
            }

            // Setup is not started from this un-awaited continuation. Instead it is queued, so it
            // runs inside the handler's event processing through Process(GetCallFinishedEvent).
            CallService.AddEventToQueue(EventNames.GetCallFinished, new GetCallFinishedEvent()
            {
                CallId = Call.Id,
                StunTurnServers = callDto.StunTurnServers.ToArray(),
                SdpDataXcc = callDto.SdpDataXcc
            });
        }

        #endregion

        #region process events

        /// <summary>
        /// The server query runs in the background when data is missing or the partner is unknown.
        /// Setup does not wait for it. For example, with servers and SDP present but an empty
        /// partner, the query fetches the partner while setup proceeds at once.
        /// </summary>
        private async Task<ITransition<MonoState>> Process(
            InboundCallCreatedParam inboundCallCreatedParam)
        {
            _stunTurnServers = inboundCallCreatedParam.StunTurnServers;

            // optimization if SdpDataXcc is provided by EarlySdpReceived already
            _earlySdp = inboundCallCreatedParam.SdpDataXcc;

            if (_stunTurnServers == null ||
                _earlySdp == null ||
                Call.Partner.IsEmpty)
            {
                InitializeFromServer();
            }

            if (_stunTurnServers != null &&
                _earlySdp != null)
            {
                return await TrySetupCallConnectionAsync();
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Same logic as for InboundCallCreatedParam, but the values come from the early SDP event.
        /// </summary>
        private async Task<ITransition<MonoState>> Process(EarlySdpReceivedEvent earlySdpReceivedEvent)
        {
            _stunTurnServers = earlySdpReceivedEvent.StunTurnServers;
            _earlySdp = earlySdpReceivedEvent.SdpDataXcc;

            if (_stunTurnServers == null ||
                _earlySdp == null ||
                Call.Partner.IsEmpty)
            {
                InitializeFromServer();
            }

            if (_stunTurnServers != null &&
                _earlySdp != null)
            {
                return await TrySetupCallConnectionAsync();
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Does not query the server again, which would only produce another GetCallFinished; setup
        /// runs only when both values are present.
        /// </summary>
        private async Task<ITransition<MonoState>> Process(GetCallFinishedEvent getCallFinishedEvent)
        {
            _stunTurnServers = getCallFinishedEvent.StunTurnServers;
            _earlySdp = getCallFinishedEvent.SdpDataXcc;

            if (_stunTurnServers != null &&
                _earlySdp != null)
            {
                return await TrySetupCallConnectionAsync();
            }

            return MonoTransition.Empty;
        }
        
        private async Task<ITransition<MonoState>> Process(InboundCallInitializedEvent inboundCallInitializedParam)
        {
            // A device GUID different from this device's means another device initialized the
            // call, so this device goes Idle with the call flagged as answered elsewhere.
            if (inboundCallInitializedParam.DeviceGuid != ServerManagement.DeviceGuid)
            {
                LogInfo(
                    $"Call {inboundCallInitializedParam.CallId} has been answered on another device " +
                    $"{inboundCallInitializedParam.DeviceGuid}");
                return CallAnsweredOnAnotherDevice();
            }

            // Unlike the other sources, this one attempts setup without checking that the values
            // are non-null.
            _earlySdp = inboundCallInitializedParam.SdpDataXcc;
            _stunTurnServers = inboundCallInitializedParam.StunTurnServers.ToArray();

            return await TrySetupCallConnectionAsync();
        }

        private ITransition<MonoState> Process(CallStateChangedEvent callStateChangedEvent)
        {
            LogInfo($"Call state changed: {callStateChangedEvent.State}, CallCapability={callStateChangedEvent.Capabilities}");
            // Capabilities are stored before the switch, so the CanAnswer test below reads the new
            // flags.
            Call.Capabilities = callStateChangedEvent.Capabilities;
            switch (callStateChangedEvent.State)
            {
                case CallState.Disconnected:
                    return MonoTransition.ToIdle();
                case CallState.Connected:
                    return CallAnsweredOnAnotherDevice();
                case CallState.Signalling:
                    // For example, a Signalling event with Capabilities = 0 lacks CanAnswer, so
                    // the call is treated as answered on another device.
                    if ((Call.Capabilities & CallCapability.CanAnswer) == 0)
                    {
                        LogInfo(
                            "Signalling (assisted) call without CallCapability.CanAnswer -> probably answered on " +
                            "different device, going to local IDLE");
                        return CallAnsweredOnAnotherDevice();
                    }
                    break;
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Starts the redirect without waiting for it and returns Empty at once; the state does not
        /// change here. The continuation logs success or a fault, and a cancelled task is not
        /// logged. The catch covers only exceptions thrown synchronously by RedirectAsync.
        /// </summary>
        private ITransition<MonoState> Process(RedirectEventArgs redirectEventArgs)
        {

            try
            {
                LogInfo(
                    $"Initiating Redirect of call '{redirectEventArgs.CallId}' to " +
                    $"'{redirectEventArgs.TargetPhoneNumber}'");

                ApiClient.RedirectAsync(redirectEventArgs.CallId, redirectEventArgs.TargetPhoneNumber).
                    ContinueWith(task =>
                    {
                        switch (task.Status)
                        {
                            case TaskStatus.RanToCompletion:
                                LogInfo(
                                    $"Redirect of call '{redirectEventArgs.CallId}' to " +
                                    $"'{redirectEventArgs.TargetPhoneNumber}' Api call finished");
                                break;
                            case TaskStatus.Faulted:
                                LogError(task.Exception.GetBaseException());
                                break;
                        }
                    });
            } 
            catch(Exception e)
            {
                LogError(e);
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Hands over whatever has been collected. The servers and SDP may still be null, and
        /// CallConnectionCreated tells Accepting whether the connection already exists.
        /// </summary>
        private ITransition<MonoState> HandleUserAcceptedCall()
        {
            return MonoTransition.ToAccepting(new AcceptingArgs
            {
                CallId = Call.Id,
                CallConnectionCreated = _callConnectionCreated,
                RemoteSdp = _earlySdp,
                StunTurnServers = _stunTurnServers
            });
        }

        /// <summary>
        /// Turns setup failures into transitions. A missing microphone gives the NoMicrophone
        /// error; any other exception gives an error that goes to Disconnecting on both outcomes,
        /// with a 3-second retry interval and an action that always reports success. It returns
        /// Empty both when setup succeeded and when it had nothing to do yet.
        /// </summary>
        private async Task<ITransition<MonoState>> TrySetupCallConnectionAsync()
        {
            try
            {
                await SetupCallConnectionAsync();
            }
            catch (NoMicrophoneException)
            {
                return await MonoTransition.ToErrorAsync(ErrorMonoStateParam.NoMicrophone(Call.Id));
            }
            catch (Exception e)
            {
                LogError(e, "Failed to create Call Connection. Transition to Error state");
                return MonoTransition.ToError(new ErrorMonoStateParam(Call.Id)
                {
                    SuccessTransition = MonoTransition.ToDisconnecting(),
                    FailedTransition = MonoTransition.ToDisconnecting(),
                    IntervalToRetry = TimeSpan.FromSeconds(3),
                    ErrorCode = CALBEREL.SoldeTor.Localization.MessageCode.ReframeMuteCtrlTitle,
                    ActionToSuccess = (_) => Task.FromResult(true),
                });
            }

            return MonoTransition.Empty;
        }

        /// <summary>
        /// Performs two steps, each at most once per entry, and can be called repeatedly as events
        /// arrive. Step one needs no existing connection, created local media and known servers.
        /// Failures other than a missing microphone are only logged, leaving _callConnectionCreated
        /// false so a later event retries.
        /// </summary>
        private async Task SetupCallConnectionAsync()
        {
            LogInfo(
                $"Setting up call connection: _callConnectionCreated:{_callConnectionCreated}, " +
                $"CallService.IsLocalMediaCreated:{CallService.IsLocalMediaCreated}, " +
                $"hasStunTurnServers:{_stunTurnServers != null}");

            if (!_callConnectionCreated &&
                CallService.IsLocalMediaCreated &&
                _stunTurnServers != null)
            {
                try
                {
                    if (!await CallService.WaitForMicroPermissionAsync())
                    {
                        throw new NoMicrophoneException();
                    }

                    LogInfo($"Calling WaitForActivatedAudioSessionAsync");
                    
                    await CallService.WaitForActivatedAudioSessionAsync();

                    LogInfo($"Calling CreateCallConnectionAsync");
                    await CallService.CreateCallConnectionAsync(Call, _stunTurnServers);
                    _callConnectionCreated = true;
                }
                catch (NoMicrophoneException e)
                {
                    LogError(e, "Microphone permission is missing");
                    throw;
                }
                catch (Exception e)
                {
                    LogError(e, "Failed to create Call Connection");
                }
            }

            // The SDP is applied on the same call that created the connection, or on a later call
            // if the SDP arrives afterwards. If applying fails, media is reset and
            // _earlySdpApplied stays false so a later call retries. If the reset also fails, the
            // exception reaches TrySetupCallConnectionAsync and leads to Error.
            if (_callConnectionCreated && !_earlySdpApplied && !string.IsNullOrEmpty(_earlySdp))
            {
                try
                {
                    LogInfo($"Calling OnEarlySdpForIncomingCallAsync");
                    await Call.OnEarlySdpForIncomingCallAsync(_earlySdp);
                    _earlySdpApplied = true;

                    LogInfo($"{nameof(_earlySdpApplied)} = {_earlySdpApplied}");
                }
                catch (Exception e)
                {
                    LogError(e, "Failed to apply EarlySDP");
                    try
                    {
                        await Call.ResetMediaAsync();
                    }
                    catch (Exception e2)
                    {
                        LogError(e2, "ResetMediaAsync failed");
                        throw;
                    }
                }
            }
        }

        #endregion

        #region cyclically check call state task

        /// <summary>
        /// Polls the server until the token is cancelled. A failed query leaves the state at
        /// NotFound. That is reported as CallNotFound, which OnHandleAsync turns into Idle.
        /// </summary>
        private async Task CheckCallStatePeriodically(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // await until wartezeit completet
                    await Task.Delay(PeriodicalCallStateCheckInterval, ct);

                    // Query Call state
                    CallState callState = CallState.NotFound;
                    try
                    {
                        LogInfo("Query call state from server");
                        callState = await ApiClient.GetCallStateAsync(Call.Id);
                    }
                    catch (Exception e)
                    {
                        LogError(e, $"Error while querying call {Call.Id} state from server");
                    }

                    // Skips reporting if the state was left while the query was running.
                    if (!ct.IsCancellationRequested)
                    {
                        CallStateReceived(callState);
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                LogInfo("Cyclic call state check task ends");
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Maps a polled state to events: NotFound gives CallNotFound (Idle), any other state
        /// besides Signalling gives CallInWrongStateOnServer (answered elsewhere), and Signalling
        /// gives nothing.
        /// </summary>
        private void CallStateReceived(CallState callState)
        {
            if (callState == CallState.NotFound)
            {
                LogInfo($"Call {Call.Id} was not found on the server");
                CallService.AddEventToQueue(EventNames.CallNotFound, new CallEvent()
                {
                    CallId = Call.Id
                });
            }
            else
            {
                LogInfo($"Received Call {Call.Id} from server, State is {callState}");
                if (callState != CallState.Signalling)
                {
                    CallService.AddEventToQueue(EventNames.CallInWrongStateOnServer, new CallEvent()
                    {
                        CallId = Call.Id
                    });
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared exit for a Connected state, a wrong server state, a missing CanAnswer and a
        /// foreign device GUID: sets the flag on the call, then goes Idle.
        /// </summary>
        private ITransition<MonoState> CallAnsweredOnAnotherDevice()
        {
            Call.AnsweredOnAnotherDevice = true;
            return MonoTransition.ToIdle();
        }
    }
}
