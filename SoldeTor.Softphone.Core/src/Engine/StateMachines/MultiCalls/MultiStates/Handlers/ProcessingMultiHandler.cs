/*
 * Runs the multi-call Processing state. Each incoming event goes one of two ways: it is handed to
 * the per-call state machines in the call-machine collection, or it becomes a transition of the
 * whole phone to line out of service, synchronizing, reconnecting or restart. On entry from
 * LineInService it prepares audio, then acts on the entry parameter by dialing, adding a call
 * machine or creating an outbound call. Most handlers return an empty transition and start API
 * calls without awaiting them. Failures of those calls come back as queued events (DialingFailed,
 * ConsultationFailed, ConsultationTransferFailed) that HandleAsync dispatches again. One field
 * holds a deferred OnHold state change between HandleCallStateChanged and HandleCallIsHold.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;
using Xamarin.Essentials;
using CallState = SoldeTor.Utility.Server.Models.CallState;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    /// <summary>
    /// This state shows that:
    /// - softphone in service,
    /// - both app and api are connected,
    /// - at least mobile user exists in missed soft phone state.
    /// </summary>
    /// <seealso cref="SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers.CallsMultiStateHandlerBase" />
    /// <seealso cref="SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.IProcessingHandler" />
    internal class ProcessingMultiHandler : CallsMultiStateHandlerBase, IProcessingHandler
    {
        /// <summary>
        /// Raised each time the call-machine collection raises its own CallServiceStateChanged,
        /// with this handler as sender and empty event args.
        /// </summary>
        public event EventHandler CallServiceStateChanged;
        /// <summary>
        /// Holds at most one deferred OnHold CallStateChangedEvent. HandleCallStateChanged stores
        /// it and HandleCallIsHold forwards it and clears it. A second deferral before release
        /// overwrites the first.
        /// </summary>
        private CallStateChangedEvent _waitedCallStateChangeParam;
        public ProcessingMultiHandler(
            IDependencyContainer dependencies,
            IMonoMachinesCollection callMachines) :
            base(dependencies, callMachines, MultiState.Processing)
        {
            // The lambda drops the collection's sender and args, so subscribers only learn that a
            // change happened.
            callMachines.CallServiceStateChanged += (a, b) => OnCallServiceStateChanged();
        }

        protected virtual void OnCallServiceStateChanged()
        {
            this.CallServiceStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected internal override async Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            // Audio is prepared only on entry from LineInService. Entering from any other state
            // skips microphone and audio-session preparation.
            if (previous is MultiState.LineInService)
            {
                // The value stays empty when the parameter carries no call id, for example a dial
                // string. PrepareAudioAsync then skips the microphone expectation but still
                // prepares the audio-session wait.
                var value = String.Empty;
                if (this.TryGetCallId(param, out Guid callId))
                {
                    value = callId.ToString();
                }

                // The returned task is not awaited, so the switch below runs without waiting for
                // audio preparation.
                this.PrepareAudioAsync(value);
            }

            switch (param)
            {
                // A plain string entry parameter is treated as a number to dial. The dial task is
                // not awaited and its failure arrives later as DialingFailed.
                case string number:
                    this.DialAsync(number);
                    break;
                case InboundCallCreatedParam inboundCallCreatedParam:
                    await CallMachines.AddAsync(inboundCallCreatedParam);
                    break;
                case EarlySdpReceivedEvent earlySdpReceivedEvent:
                    await CallMachines.AddAsync(earlySdpReceivedEvent);
                    break;
                case OutboundCallCreatedEvent callCreatedEvent:
                    // Only the outbound-created case returns its own transition. All other cases,
                    // including unmatched parameters, end with the empty transition below.
                    return await this.CreateOutboundCallAsync(callCreatedEvent);
            }

            return MultiTransition.Empty;
        }

        /// <summary>
        /// Maps each event to a handler. Cases that need a typed parameter (UserSwapToCall,
        /// OnIncomingVoipPush, OutboundCallInitialized) break out and return the empty transition
        /// when the parameter has another type. Unlisted events are ignored the same way.
        /// </summary>
        public override Task<ITransition<MultiState>> HandleAsync(EventNames eventName, object param)
        {
            switch (eventName)
            {
                case EventNames.Dial:
                    // A non-string parameter becomes null here and is passed to DialAsync as is.
                    this.DialAsync(param as string);
                    return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
                case EventNames.AudioSessionActivated:
                    // Creates local media once the audio session is reported active, but only if
                    // microphone permission is granted.
                    return this.HandleAudioSessionActivated(param);
                case EventNames.SoftphoneStateChanged:
                    return TryToLineOutAsync(param);
                case EventNames.AllCallsRemoved:
                    return TryToLineInAsync();
                case EventNames.EventHubReconnecting:
                    return this.HandleEventHubReconnecting();
                case EventNames.CallServiceStopped:
                    return ToNotInAsync();
                case EventNames.EventHubClosed:
                    // A closed event hub is handled by restarting the call service. The state
                    // stays Processing.
                    return RestartAsync();
                case EventNames.OutboundCallCreated:
                    return this.CreateOutboundCallAsync(param);
                case EventNames.DialingFailed:
                    return this.HandleDialingFailed();
                case EventNames.StartConsultation:
                    // Starts a consultation call from the current connected or held call. A
                    // non-string parameter is passed on as null.
                    return this.StartConsultation(param as string);
                case EventNames.ConsultationTransfer:
                    return this.HandleConsultationTransfer();
                case EventNames.ConsultationTransferFailed:
                    return this.HandleConsultationTransferFailed(param as Exception);
                case EventNames.ConsultationFailed:
                    return this.HandleConsultationFailed(param as Exception);
                case EventNames.UserSwapToCall:
                    if (param is Guid callId)
                    {
                        return this.StartSwapHoldAsync(callId);
                    }

                    break;
                case EventNames.OnIncomingVoipPush:
                    if (param is CallSignallingPushDto callSignallingPushDto)
                    {
                        return HandleIncomingVoipPush(callSignallingPushDto);
                    }

                    break;
                case EventNames.OutboundCallInitialized:
                    if (param is OutboundCallInitializedEvent outboundCallInitializedEvent)
                    {
                        return HandleOutboundCallInitializedAsync(outboundCallInitializedEvent);
                    }

                    break;
                case EventNames.UserAcceptedCall:
                    return this.HandleUserAcceptedCallAsync(eventName, param);
                case EventNames.CallStateChanged:
                    return this.HandleCallStateChanged(eventName, param);
                case EventNames.CallIsOnHold:
                    return this.HandleCallIsHold(param);
                case EventNames.AcceptingFailed:
                    // The reopen flag is set before the failure is forwarded to the call machine.
                    this.CallService.IsReopenSoftphonePending = true;
                    return TransitToCallAsync(eventName, param);
                // ErrorStateRetry is forwarded only when its parameter is a StateTimeoutEventArgs
                // of ErrorMonoStateParam. Otherwise it falls to default and is ignored.
                case EventNames.ErrorStateRetry when param is StateTimeoutEventArgs<ErrorMonoStateParam>:
                case EventNames.InboundCallInitialized:
                case EventNames.CallConnectionStateChanged:
                case EventNames.SdpReceived:
                case EventNames.EarlySdpReceived:
                case EventNames.CallPartnerChanged:
                case EventNames.UserRejectedCall:
                case EventNames.UserHoldedCall:
                case EventNames.UserUnholdedCall:
                case EventNames.DisconnectingCall:
                case EventNames.AudioStreamStateChanged:
                case EventNames.CallConnectionCreated:
                case EventNames.AcceptingAlreadyAccepted:
                case EventNames.AcceptingStateTimeOut:
                case EventNames.DialingStateTimeout:
                case EventNames.DisconnectingStateTimeout:
                case EventNames.RejectingStateTimeout:
                case EventNames.RepairStateTimeOut:
                case EventNames.RejectedStateTimeout:
                case EventNames.CallInWrongStateOnServer:
                case EventNames.SignalingTimeoutReached:
                case EventNames.SdpFromXccProcessingFailed:
                case EventNames.SdpFromXccProcessingSucceed:
                case EventNames.CallNotFound:
                case EventNames.Redirect:
                case EventNames.OutboundCallFailed:
                case EventNames.MediaConnectionCancelled:
                case EventNames.GetCallFinished:
                case EventNames.RetryRepair:
                    // All these per-call events go unchanged to TransitToCallAsync from the base
                    // class, which returns the resulting multi transition.
                    return TransitToCallAsync(eventName, param);
                case EventNames.EventHubConnected:
                case EventNames.LocalMediaCreated:
                case EventNames.ApiIsConnected:
                case EventNames.MicrophonePermissionFailed:
                    // These connection and media events go to every call machine without a
                    // parameter, and the multi state does not change.
                    CallMachines.TransitEventToAll(eventName);
                    return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
                default:
                    break;
            }

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        private async Task<ITransition<MultiState>> HandleAudioSessionActivated(object param)
        {
            // Local media is created only when permission is already granted. A denied or unknown
            // status silently skips it and still returns the empty transition.
            var permissionStatus = await PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Microphone);
            if (permissionStatus == PermissionStatus.Granted)
            {
                await CallService.CreateLocalMediaAsync();
            }

            return MultiTransition.Empty;
        }

        private async Task<ITransition<MultiState>> HandleUserAcceptedCallAsync(EventNames eventName, object param)
        {
            // The softphone view is shown before any waiting, so the user sees the call while
            // permission and audio are pending.
            CallService.ShowSoftPhoneView(ShowViewType.DueToUserAcceptedCall, true);

            // If the permission wait reports false, the call machine receives
            // MicrophonePermissionFailed instead of UserAcceptedCall, and audio-session wait and
            // media start are skipped.
            if (!await CallService.WaitForMicroPermissionAsync())
            {
                return await TransitToCallAsync(EventNames.MicrophonePermissionFailed, param);
            }

            // The order is fixed: wait for an active audio session, then start local media, and
            // only then forward the acceptance to the call machine.
            await CallService.WaitForActivatedAudioSessionAsync();
            await StartLocalMediaAsync();
            return await TransitToCallAsync(eventName, param);
        }

        private async Task<ITransition<MultiState>> HandleOutboundCallInitializedAsync(
            OutboundCallInitializedEvent ocie)
        {
            // Same order as an accepted call: audio session first, then local media, before the
            // call is shown and forwarded.
            await CallService.WaitForActivatedAudioSessionAsync();
            await StartLocalMediaAsync();

            // To use CalID immediately from EventArgs, create call if it missing. 
            if (!CallMachines.TryGetMachine(ocie.CallId, out _))
            {
                // The machine is added with an empty number and only the event's call id, so the
                // transition below finds a machine for that id.
                await CallMachines.AddAsync(string.Empty, ocie.CallId);
            }

            CallService.ShowSoftPhoneView(ShowViewType.DueToOutgoingCall, false);
            // Uses the synchronous TransitToCall, unlike the other forwarding paths here.
            return this.TransitToCall(EventNames.OutboundCallInitialized, ocie);
        }

        private async Task<ITransition<MultiState>> HandleCallStateChanged(EventNames eventName, object param)
        {
            if (param is CallStateChangedEvent ev)
            {
                // The selected call changes for every OnHold event, including one that is deferred
                // below.
                if (ev.State == CallState.OnHold)
                {
                    _dependencies.CallService.ChangeSelectedCall(ev.CallId);
                }
                // Defers only when all four hold: the event says OnHold, a machine exists for that
                // call, that machine is already in OnHold, and another call is Connected. Example:
                // call A Connected, call B machine OnHold, server reports B OnHold; B's event is
                // stored and not forwarded.
                if (ev.State == CallState.OnHold && CallMachines.TryGetMachine(ev.CallId, out var stateMachine) && stateMachine.CurrentState == MonoState.OnHold && CallMachines.GetAll().Any(x => x.CurrentState == MonoState.Connected && x.CallId != stateMachine.CallId))
                {
                    //Bug Fixing: So that the call doesn't appear in Close Call state, the Holding state is ignored until connected state is complete.
                    LogSoftphone.Info2($"Waiting for holding other call.{ev.CallId}");
                    // Stores the event until HandleCallIsHold sees a different call on hold. Any
                    // earlier stored event is replaced.
                    this._waitedCallStateChangeParam = ev;
                    return MultiTransition.Empty;
                }
            }
            // Events that are not CallStateChangedEvent, or that do not meet the deferral
            // condition, are forwarded at once.
            return await TransitToCallAsync(eventName, param);
        }

        private async Task<ITransition<MultiState>> HandleCallIsHold(object param)
        {
            if (param is Guid callId)
            {
                // Release happens only for a different call id. Example: stored event for B, then
                // CallIsOnHold for A, so B's event is forwarded as CallStateChanged. CallIsOnHold
                // for B itself, or with nothing stored, returns the empty transition.
                if (this._waitedCallStateChangeParam != null && this._waitedCallStateChangeParam.CallId != callId)
                {
                    LogSoftphone.Info2($"Release event of waited call.this call:{callId}, waited call:{this._waitedCallStateChangeParam.CallId}");
                    var transition = await this.TransitToCallAsync(EventNames.CallStateChanged, this._waitedCallStateChangeParam);
                    // Cleared only after the forwarded transition completes. If forwarding throws,
                    // the stored event remains.
                    this._waitedCallStateChangeParam = null;
                    return transition;
                }
            }
            return MultiTransition.Empty;
        }

        private async Task<ITransition<MultiState>> HandleConsultationTransferFailed(Exception ex)
        {
            // Gets the first inner exception of the faulted transfer task, queued by
            // HandleConsultationTransfer. The switch matches on that exception's own
            // InnerException.
            LogSoftphone.Error2(ex, "");
            // A null exception or a null inner exception reaches default and moves the line to out
            // of service.
            switch (ex?.InnerException)
            {
                case ExceptionSoftphoneNotFound exceptionSoftphoneNotFound:
                    // Softphone-not-found and not-in-service both restart the call service instead
                    // of changing state.
                    return await RestartAsync();
                case ExceptionSoftphoneNotInService exceptionSoftphoneNotInService:
                    return await RestartAsync();
                case ExceptionOnHoldCallNotFound exceptionOnHoldCallNotFound:
                    // Missing-call and invalid-capability cases log the error and move to
                    // synchronizing, presumably to refresh call state from the server.
                    return this.HandleCallNotFound(exceptionOnHoldCallNotFound);
                case ExceptionConsultationCallNotFound exceptionConsultationCallNotFound:
                    return this.HandleCallNotFound(exceptionConsultationCallNotFound);
                case ExceptionInvalidOnHoldCallStateCapability exceptionOnHoldCallNotFound:
                    return this.HandleInvalidCallStateCapability(exceptionOnHoldCallNotFound);
                case ExceptionInvalidConsultationCallStateCapability exceptionConsultationCallNotFound:
                    return this.HandleInvalidCallStateCapability(exceptionConsultationCallNotFound);
                default:
                    return await MultiTransition.ToLineOutOfServiceAsync();
            }
        }

        private ITransition<MultiState> HandleInvalidCallStateCapability(ExceptionInvalidCallStateCapability ex)
        {
            LogSoftphone.Error2(ex, "");
            return MultiTransition.ToSynchronizing();
        }

        private ITransition<MultiState> HandleCallNotFound(ExceptionCallNotFound ex)
        {
            LogSoftphone.Error2(ex, "");
            return MultiTransition.ToSynchronizing();
        }

        private Task<ITransition<MultiState>> HandleConsultationTransfer()
        {
            try
            {
                var callMachine = this.CallMachines.GetAll();
                // First throws when no call is Holding or OnHold, or none is Connected. The catch
                // below logs it, returns the empty transition and makes no API call.
                var consultedCallId = callMachine.First(c =>
                    c.CurrentState == MonoState.Holding || c.CurrentState == MonoState.OnHold).CallId;
                var consultingCallId = callMachine.First(x => x.CurrentState == MonoState.Connected).CallId;
                // The transfer is not awaited. A faulted task queues ConsultationTransferFailed
                // with its first inner exception, which comes back to
                // HandleConsultationTransferFailed.
                this.ApiClient.ConsultationTransfer(consultedCallId, consultingCallId).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        this.CallService.AddEventToQueue(EventNames.ConsultationTransferFailed, t.Exception?.InnerExceptions.FirstOrDefault());
                    }
                });
                return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
            }
            catch (Exception ex)
            {
                LogSoftphone.Error2(ex, "");
                return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
            }
        }

        private Task<ITransition<MultiState>> HandleConsultationFailed(Exception exception)
        {
            // Expects the AggregateException queued by StartConsultation. Any other exception type
            // is rethrown to the caller.
            if (!(exception is AggregateException aggEx))
            {
                throw exception;
            }

            // An aggregate with no inner exceptions is rethrown as is. Otherwise its first inner
            // exception is logged and chooses the user message below.
            var baseAggregationException = aggEx.InnerExceptions.FirstOrDefault() ?? throw aggEx;
            LogSoftphone.Error2(baseAggregationException, "");
            MessageCode noti;
            switch (aggEx.InnerExceptions.FirstOrDefault())
            {
                case ExceptionSoftphoneNotFound exceptionSoftphoneNotFound:
                    noti = MessageCode.SoftphoneNotFound;
                    break;
                case ExceptionSoftphoneNotInService exceptionSoftphoneNotInService:
                    noti = MessageCode.SoftphoneInOutOfService;
                    break;
                case ExceptionCallNotFound exceptionCallNotFound:
                    noti = MessageCode.CallNotFound;
                    break;
                case ExceptionInvalidCallStateCapability exceptionInvalidCallStateCapability:
                    noti = MessageCode.InvalidCallState;
                    break;
                case ExceptionInvalidDestinationNumber exceptionInvalidDestinationNumber:
                    noti = MessageCode.InvalidDestinationNumber;
                    break;
                case ExceptionApi exceptionApi:
                    noti = MessageCode.ApiUnavailable;
                    break;
                default:
                    // An inner exception type not listed above rethrows the whole aggregate, so no
                    // message is set.
                    throw aggEx;
            }

            // The chosen message code goes to the call service with the value 2, and the multi
            // state does not change.
            this.CallService.SetMessage(noti, 2);
            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        private Task<ITransition<MultiState>> StartConsultation(string number)
        {
            // With no Connected, OnHold or Holding call there is nothing to consult from, and the
            // request is dropped.
            var consultingCallId = this.GetConsultingCallId();
            if (consultingCallId == null)
            {
                return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
            }

            var eventArgs = new CallEvent { CallId = consultingCallId.Value };
            // Not awaited. A faulted task queues ConsultationFailed with the whole
            // AggregateException, the form HandleConsultationFailed requires.
            this.ApiClient.StartConsultationAsync(number, consultingCallId.Value).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    this.CallService.AddEventToQueue(EventNames.ConsultationFailed, t.Exception);
                }
            }, TaskContinuationOptions.DenyChildAttach);

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        private Guid? GetConsultingCallId()
        {
            var call = CallMachines.GetAll().FirstOrDefault(m =>
                m.CurrentState == MonoState.Connected ||
                m.CurrentState == MonoState.OnHold ||
                m.CurrentState == MonoState.Holding);
            return call?.CallId;
        }

        /// <summary>
        /// Reads the call id from the three entry parameter types that carry one. Any other
        /// parameter gives Guid.Empty and false.
        /// </summary>
        private bool TryGetCallId(object param, out Guid callId)
        {
            switch (param)
            {
                case InboundCallCreatedParam inboundCallCreatedParam:
                    callId = inboundCallCreatedParam.CallId;
                    return true;
                case EarlySdpReceivedEvent earlySdpReceivedEvent:
                    callId = earlySdpReceivedEvent.CallId;
                    return true;
                case OutboundCallCreatedEvent outboundCallCreatedEvent:
                    callId = outboundCallCreatedEvent.CallId;
                    return true;
            }

            callId = Guid.Empty;
            return false;
        }

        private Guid? GetConsultedCallId()
        {
            var call = CallMachines.GetAll().FirstOrDefault(m =>
                m.CurrentState == MonoState.Accepting ||
                m.CurrentState == MonoState.Dialing ||
                m.CurrentState == MonoState.Connected);
            return call?.CallId;
        }

        private Task<ITransition<MultiState>> StartSwapHoldAsync(Guid swapToCallId)
        {
            var monoStates = CallMachines.GetAll();
            // The first Connected call is the one swapped out. If no call is connected, the target
            // call is only unheld.
            var connectedCall = monoStates.FirstOrDefault(c => c.CurrentState == MonoState.Connected);
            if (connectedCall != null)
            {
                LogSoftphone.Info2($"Try to SwapHold from call '{connectedCall.CallId}' to call '{swapToCallId}'");
                // The swap result is only logged. Failures do not produce queued events or
                // transitions.
                this.ApiClient.SwapHold(connectedCall.CallId, swapToCallId).ContinueWith(result =>
                {
                    LogSoftphone.Info2($"SwapHold from call '{connectedCall.CallId}' to call '{swapToCallId}' result is {result}");
                });
            }
            else
            {
                LogSoftphone.Info2($"Try to Unhold call '{swapToCallId}'");
                this.ApiClient.UnHold(swapToCallId).ContinueWith(result =>
                {
                    LogSoftphone.Info2($"Unhold call '{swapToCallId}' result is {result}");
                });
            }

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        internal virtual Task<ITransition<MultiState>> HandleEventHubReconnecting()
        {
            // Moves to Reconnecting only if the hub really is disconnected. If it already reports
            // connected, the reconnecting event is ignored.
            if (!this.EventHub.IsHubConnected)
            {
                return MultiTransition.ToReconnectingAsync();
            }

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        internal virtual Task<ITransition<MultiState>> HandleDialingFailed()
        {
            // A failed dial returns to line in service only when no call machines remain. With
            // other calls active the state stays Processing.
            if (!CallMachines.Any())
            {
                return TryToLineInAsync();
            }

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }

        internal virtual Task<ITransition<MultiState>> CreateOutboundCallAsync(
            object param)
        {
            if (param is OutboundCallCreatedEvent @event)
            {
                return this.CreateOutboundCallAsync(@event);
            }

            // Any parameter other than OutboundCallCreatedEvent throws, with the parameter name as
            // the message.
            throw new ArgumentException(nameof(param));
        }

        internal virtual async Task<ITransition<MultiState>> CreateOutboundCallAsync(
            OutboundCallCreatedEvent outboundCallCreatedEvent)
        {
            // Adds a call machine keyed by the event's call id and number. The multi state itself
            // does not change.
            await CallMachines.AddAsync(outboundCallCreatedEvent.CallNumber,
                outboundCallCreatedEvent.CallId);
            return MultiTransition.Empty;
        }

        private async Task<ITransition<MultiState>> HandleIncomingVoipPush(
            CallSignallingPushDto callSignallingPushDto)
        {
            // A push for a known call is forwarded to its machine. A push for an unknown call
            // creates an inbound machine that can only be answered or dropped.
            if (CallMachines.TryGetMachine(callSignallingPushDto.CallId, out _))
            {
                await TransitToCallAsync(EventNames.OnIncomingVoipPush, callSignallingPushDto);
            }
            else
            {
                var inboundCallCreatedParam = new InboundCallCreatedParam
                {
                    CallId = callSignallingPushDto.CallId,
                    Number = callSignallingPushDto.CallerNumber,
                    PartnerName = callSignallingPushDto.CallPartnerDisplayName,
                    Capabilities = CallCapability.CanDrop | CallCapability.CanAnswer
                };

                await CallMachines.AddAsync(inboundCallCreatedParam);
            }

            return MultiTransition.Empty;
        }

        internal virtual Task<ITransition<MultiState>> TryToLineOutAsync(object param)
        {
            // Any parameter that is not a SoftphoneStateChangedEventDto, not only null, throws
            // ArgumentNullException.
            var softphoneStateChangedEventDto = param as SoftphoneStateChangedEventDto;
            if (softphoneStateChangedEventDto == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            return TryToLineOutAsync(softphoneStateChangedEventDto.SoftphoneState);
        }

        internal virtual async Task<ITransition<MultiState>> TryToLineOutAsync(SoftphoneState state)
        {
            // Processing set LineOutOfService if state is 'SoftphoneState.OutOfService'
            if (state == SoftphoneState.OutOfService)
            {
                return await ToLineOutAsync();
            }

            return MultiTransition.Empty;
        }

        internal virtual async Task<ITransition<MultiState>> ToLineOutAsync()
        {
            LogSoftphone.Info2(nameof(ToLineOutAsync));
            // Clears the call state before the transition to line out of service is produced.
            await ClearAsync();
            return await MultiTransition.ToLineOutOfServiceAsync();
        }

        internal async Task StartLocalMediaAsync()
        {
            // Creates local media first, then lets the call service react to its start.
            await CallService.CreateLocalMediaAsync();

            await CallService.OnStartLocalMediaAsync();
        }

        internal virtual Task<Guid> DialAsync(string callNumber)
        {
            // The continuation logs a failed dial and queues DialingFailed. Reading preTask.Result
            // then rethrows as AggregateException, so the returned task also faults. On success it
            // carries the call id from the API.
            return this.ApiClient.DialApiAsync(callNumber).ContinueWith(
                preTask =>
                {
                    if (preTask.IsFaulted)
                    {
                        LogSoftphone.Error2(preTask.Exception, "");
                        this.CallService.AddEventToQueue(EventNames.DialingFailed,
                            default);
                    }

                    return preTask.Result;
                }, TaskContinuationOptions.DenyChildAttach);
        }

        internal virtual async Task PrepareAudioAsync(string callId)
        {
            // The microphone expectation is registered only for a non-empty call id. Preparation
            // of the audio-session wait always runs.
            if (!string.IsNullOrEmpty(callId))
            {
                await CallService.ExpectMicrophonePermissionAsync(false, callId);
            }
            this.CallService.PrepareWaitingForActivateAudioSession();
        }

        internal virtual Task<ITransition<MultiState>> RestartAsync()
        {
            // Async wrapper over Restart so restart can be returned from the async dispatch paths.
            return Task.FromResult(this.Restart());
        }

        internal virtual ITransition<MultiState> Restart()
        {
            // Restarts the call service and leaves the multi state unchanged through the empty
            // transition.
            this.CallService.Restart();
            return MultiTransition.Empty;
        }
    }
}
