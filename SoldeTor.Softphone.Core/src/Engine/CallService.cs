using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Softphone2.DialCommands;
using ObjectiveCharlie.PhoneEngine;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Utility.Server;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine;

/// <summary>
/// Contract for the calling engine: places, answers, holds, swaps and transfers calls and reports
/// its state through the events below.
/// </summary>
public interface ICallService
{
    /// <summary>
    /// An event that is raised when softphone changed own state.
    /// </summary>
    event Action StateChanged;

    /// <summary>
    /// An event that is raised when call status changed.
    /// </summary>
    event Action CallStateChanged;

    /// <summary>
    /// An event that is raised when active call changed
    /// </summary>
    event Action SelectedCallChanged;

    /// <summary>
    /// An event that is raised when call was ended.
    /// </summary>
    event Action<CallEventArgs> CallEnded;

    /// <summary>
    /// An event that is raised when call was started.
    /// </summary>
    event Action CallStarted;

    /// <summary>
    /// An event that is raised when any of call's property are changed.
    /// </summary>
    event Action AudioStreamStateChanged;

    /// <summary>
    /// An event that is raised when call partner is changed.
    /// </summary>
    event Action CallPartnerChanged;

    /// <summary>
    /// An event that is raised when call send any DTMF tone.
    /// </summary>
    event Action DtmfToneChanged;

    /// <summary>
    /// An event that is raised when new message box with info should be shown
    /// </summary>
    event Action<MessageCode> OnNewMessageInfo;

    /// <summary>
    /// Counterpart of OnNewMessageInfo, raised when an info message with the given code should be
    /// taken down.
    /// </summary>
    event Action<MessageCode> OnRemovedMessageInfo;

    /// <summary>
    /// One raise can carry several calls, each paired with the kind of change applied to it.
    /// </summary>
    event EventHandler<IEnumerable<(ICall Call, CallChangeActionType ChangedAction)>> CallCollectionChanged;

    bool IsSoftphoneSupported { get; }

    List<ICall> Calls { get; }

    /// <summary>
    /// Caller's number or name to show
    /// </summary>
    string CallPartnerName { get; }

    /// <summary>
    /// Is there any call
    /// </summary>
    bool HasCalls { get; }

    /// <summary>
    /// State of the whole line, as distinct from the per-call MonoState.
    /// </summary>
    MultiState CurrentState { get; }

    bool IsLocalMediaStarted { get; }

    /// <summary>
    /// Indicates is media connection successfuly created or not
    /// </summary>
    bool IsLocalMediaCreated { get; }

    /// <summary>
    /// Set through SetSoftPhoneForUserIsEnabled; it differs from IsSoftphoneSupported, which is a
    /// capability, not a setting.
    /// </summary>
    bool IsSoftPhoneEnabled { get; }

    /// <summary>
    /// Suppress opening of the softphone when result of health check at startup is 'unreachable'
    /// </summary>
    bool IsReopenSoftphonePending { get; set; }

    /// <summary>
    /// This method check is voice/video with call available for user
    /// </summary>
    Task<bool> GetIsSoftphoneAvailableAsync(CancellationToken ct = default);

    void SetSoftPhoneForUserIsEnabled(bool isEnabled);

    ICall SelectedCall { get; }

    /// <summary>
    /// Restart, Start and Stop act on the whole service, not on a single call.
    /// </summary>
    void Restart();

    void Start();

    void Stop();

    /// <summary>
    /// Rebuilds the media connection of an existing call using the given STUN/TURN servers.
    /// </summary>
    Task ReconnectCallAsync(
        Guid callId,
        List<StunTurnServerDto> stunTurnServers,
        CancellationToken cancellationToken);

    void SetPartner(Guid callId, string displayName, string number);

    /// <summary>
    /// A closeAfterSeconds of zero is the default; any other value is a number of seconds.
    /// </summary>
    void SetMessage(MessageCode messageCode, int closeAfterSeconds = 0);

    /// <summary>
    /// Shows the message when isShown is true, else takes it down.
    /// </summary>
    void SetMessage(bool isShown, MessageCode messageCode);
    void PlayOutgoingRingtone();
    void StopOutgoingRingtone();
    void SignalIceConnectionStateInfo(IceConnectionState connectionState);
    void SignalCallRejected(bool start);
    void RemoveMessage(MessageCode messageCode);
    void Reject(Guid callId);
    /// <summary>
    /// The Single variants act without a call id, so they fit single call mode only; the Guid
    /// overloads address one call among several.
    /// </summary>
    void RejectSingleCall();
    void AcceptCall(Guid callId);
    void AcceptSingleCall();

    /// <summary>
    /// Disconnect call in single call mod.
    /// </summary>
    void TryToDisconnectSingleCall();

    /// <summary>
    /// Disconnect call in multi call mode.
    /// </summary>
    void TryToDisconnecting(Guid callId);

    /// <summary>
    /// The number is passed through as a string with no parsing shown here.
    /// </summary>
    void Dial(string number);

    /// <summary>
    /// Add new string to current log or create new log file and add the string to file
    /// </summary>
    void AddLogEntry(string logEntry, Guid? callId = null);
    void SetLicense();

    /// <summary>
    /// When requestFromUi is false the call is not made on behalf of the screen; requestCode
    /// defaults to an empty string.
    /// </summary>
    Task<bool> ExpectMicrophonePermissionAsync(bool requestFromUi = false, string requestCode = "");

    Task<bool> WaitForActivatedAudioSessionAsync();

    Task OnStartLocalMediaAsync();

    void ChangeSelectedCall(Guid value);

    Task CreateCallConnectionAsync(
        ICall activeCall,
        IEnumerable<StunTurnServerDto> stunTurnServers);

    /// <summary>
    /// Events go into a queue, so the state machine handles them one after another rather than on
    /// the caller's thread.
    /// </summary>
    void AddEventToQueue(EventNames eventName, object data = null);

    void OnCallStarted(Guid callId);

    Task OnStopLocalMediaAsync();

    void ReportCallIsBusy();

    void PrepareWaitingForActivateAudioSession();

    void OnCallEnded(Guid callId);

    Task RemoveCallAsync(ICall call);

    void InvokeCallStateChanged();
    void OnReceivedPingEvent(Guid eventGuid);
    /// <summary>
    /// The optional capabilities default to None, which means no extra actions are offered for the
    /// call.
    /// </summary>
    ICall CreateSingleActiveCall(Guid callId, bool isInbound, string clientLookup, string partnerName = null, CallCapability capabilities = CallCapability.Empty);

    /// <summary>
    /// An early call is made from its id alone, with no number or partner yet; IsEarlyCall tells
    /// such calls apart.
    /// </summary>
    ICall CreateEarlyCall(Guid id);

    ICall CreateCall(Guid id, bool incoming, string number, string partner, CallCapability capabilities = CallCapability.Empty);
    
    Task DeactivateAudioSessionAsync();

    Task CreateLocalMediaAsync();

    /// <summary>
    /// Set mute for microphone
    /// </summary>
    /// <param name="isMuted">if set to <c>true</c> [is muted].</param>
    bool SetMute(bool isMuted);

    /// <summary>
    /// A flag that determines whether all calls are muted or not.
    /// </summary>
    public bool IsMuted { get; set; }

    /// <summary>
    /// Hold and Unhold are the requests; OnCallHeld and OnCallUnheld report that the change took
    /// effect.
    /// </summary>
    void Hold(Guid callId);

    void OnCallHeld(Guid callId);

    void Unhold(Guid callId);

    void OnCallUnheld(Guid callId);
 
    /// <summary>
    /// The overload without an id works on the current calls; the one with an id names the call to
    /// swap to. Both return whether the swap went ahead.
    /// </summary>
    bool SwapHold();

    bool SwapHold(Guid callId);

    /// <summary>
    /// Returns whether the transfer was started.
    /// </summary>
    bool ConsultationTransfer();

    void SendLogsToServer(Guid callId);

    void OnFirstAudioFrameReceived(ICall call);

    /// <summary>
    /// Open call SoftPhone view. No-op if other softphone view is opened.
    /// </summary>
    void ShowSoftPhoneView(ShowViewType dueToUserRequest, bool animated = true);

    /// <summary>
    /// Called before a call is torn down so the per-call state can get ready for the end.
    /// </summary>
    void PrepareToEndCall(Guid id);

    Task<bool> WaitForMicroPermissionAsync();

    bool IsEarlyCall(ICall call);
}

/// <summary>
/// Order follows a WebRTC connection's lifecycle from Idle to Closed; code that compares these
/// values by number depends on this order.
/// </summary>
public enum WebRTCState
{
    Idle,
    ConnectionNew,
    ConnectionInitializing,
    ConnectionConnecting,
    ConnectionConnected,
    ConnectionFailing,
    ConnectionFailed,
    ConnectionClosing,
    ConnectionClosed,

    // Older names of the states above.
    New = ConnectionNew,
    IceConnectionChecking = ConnectionConnecting,
    Connected = ConnectionConnected,
    Closed = ConnectionClosed
}

/// <summary>
/// Determines which view is showen.
/// </summary>
public enum ShowViewType
{
    None,
    DueToIncommingCall,
    DueToOutgoingCall,
    DueToUserRequest,
    DueToStartConsultation,
    DueToStartRedirect,
    DueToUserAcceptedCall,
    DueToShowInfo,
    UpdateIncomingCallView,
    UpdateOutgoingCallView,

    // Names the platform uses for the same values.
    Ignore = None,
    StartIncomingCall = DueToIncommingCall,
    StartOutgoingCall = DueToOutgoingCall,
    ShowCallView = DueToUserRequest,
    ShowConsultationView = DueToStartConsultation,
    ShowRedirectView = DueToStartRedirect,
    AcceptedCall = DueToUserAcceptedCall,
    ShowInfoView = DueToShowInfo,
    AcceptCall = DueToUserAcceptedCall,
    NONE = None,
    FullScreen = None,
    IncomingCall = DueToIncommingCall,
    CallViewActive = DueToUserRequest,
    ConsultationCall = DueToStartConsultation,
    Forward = DueToStartRedirect,
}

/// <summary>
/// Explicit values start at 1, so default(IceConnectionState) is 0, which no member has.
/// </summary>
public enum IceConnectionState
{
    New = 1,
    Checking = 2,
    Connected = 3,
    Completed = 4,
    Failed = 5,
    Disconnected = 6,
    Closed = 7,

    /// <summary>
    /// Connected, but the media reports arrive late: a quality problem.
    /// </summary>
    Quality = 8
}

/// <summary>
/// The calling engine behind ICallService. It owns the line state machine, the queue through which
/// every event reaches that machine one at a time, the hub handler that feeds the queue, the call
/// collection and the call tones. The platform subclass creates the call objects and the media;
/// the app creates that subclass once and keeps it in Instance.
/// </summary>
public abstract class CallService : ICallService
{
    private static readonly TimeSpan AudioSessionTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The process-wide engine, set by the app when it creates the platform subclass.
    /// </summary>
    public static CallService Instance { get; set; }

    private readonly CallCollection _calls;
    private readonly MultiStateMachine _multiStateMachine;
    private readonly ISoftphoneEventsQueue<(EventNames, object)> _eventsQueue;
    private readonly EnvironmentManager _environmentManager = new EnvironmentManager();
    private readonly DialCommands _dialCommands;
    private EventHubHandler _eventHubHandler;
    private Guid _selectedCallId = Guid.Empty;
    private MessageCode _messageCodes = MessageCode.NoError;
    private TaskCompletionSource<bool> _audioSessionActivated = NewCompletionSource();
    private TaskCompletionSource<bool> _microPermission;
    private bool _isMuted;
    private MultiState _lastState;

    public event Action StateChanged;
    public event Action CallStateChanged;
    public event Action SelectedCallChanged;
    public event Action<CallEventArgs> CallEnded;
    public event Action CallStarted;
    public event Action AudioStreamStateChanged;
    public event Action CallPartnerChanged;
    public event Action DtmfToneChanged;
    public event Action<MessageCode> OnNewMessageInfo;
    public event Action<MessageCode> OnRemovedMessageInfo;
    public event EventHandler<IEnumerable<(ICall Call, CallChangeActionType ChangedAction)>> CallCollectionChanged;

    /// <summary>
    /// Raised each time the line comes into service.
    /// </summary>
    public event Action CallServiceInitialized;

    protected CallService(CallCollection calls, IDependencyContainer dependencies)
    {
        _calls = calls ?? throw new ArgumentNullException(nameof(calls));
        Dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));

        _multiStateMachine = new MultiStateMachine(dependencies);
        _multiStateMachine.StateChanged += (sender, args) => OnStateChanged();
        _eventsQueue = new SoftphoneEventsQueueV2<(EventNames, object)>(
            item => item.Item1 == EventNames.ActivateAudioSessionInMainThread
                ? ActivateAudioSessionInMainThread()
                : _multiStateMachine.HandleAsync(item.Item1, item.Item2),
            dependencies.LogSoftphone);
        _dialCommands = new DialCommands(dependencies.LogSoftphone);

        _calls.CallCollectionChanged += (sender, changes) =>
        {
            CallCollectionChanged?.Invoke(this, changes?.Select(change => (change.Item1, change.Item2)));
            OnStateChanged();
        };
    }

    public IDependencyContainer Dependencies { get; }

    protected ILogWithLevel Log => Dependencies.LogSoftphone;

    public virtual bool IsSoftphoneSupported => true;

    public List<ICall> Calls => _calls.GetAll();

    public string CallPartnerName
    {
        get
        {
            var partner = SelectedCall?.Partner;
            return string.IsNullOrEmpty(partner?.DisplayName) ? partner?.Number : partner.DisplayName;
        }
    }

    public bool HasCalls => _calls.Any();

    public MultiState CurrentState => _multiStateMachine.CurrentState;

    public bool IsLocalMediaStarted { get; protected set; }

    public bool IsLocalMediaCreated { get; protected set; }

    /// <summary>
    /// Off until the user's device list shows a mobile softphone (SetSoftPhoneForUserIsEnabled), which starts the service.
    /// </summary>
    public bool IsSoftPhoneEnabled { get; private set; }

    public bool IsReopenSoftphonePending { get; set; }

    /// <summary>
    /// Whether IPv6 addresses are offered for the media connection besides IPv4.
    /// </summary>
    public bool UseIpV6 { get; private set; }

    /// <summary>
    /// The address families the media connection gathers candidates for.
    /// </summary>
    public FM.IceLink.AddressType[] UsedIpVersions => UseIpV6
        ? new[] { FM.IceLink.AddressType.IPv4, FM.IceLink.AddressType.IPv6 }
        : new[] { FM.IceLink.AddressType.IPv4 };

    /// <summary>
    /// The selected call, else the first call, else Call.Empty.
    /// </summary>
    public ICall SelectedCall => _calls.FindCall(_selectedCallId) ?? _calls.FirstOrDefault() ?? Call.Empty;

    public bool IsMuted
    {
        get => _isMuted;
        set => SetMute(value);
    }

    #region Life cycle

    public virtual void Start()
    {
        if (!IsSoftphoneSupported || !IsSoftPhoneEnabled)
        {
            Log.Info2($"Softphone not started: supported={IsSoftphoneSupported}, enabled={IsSoftPhoneEnabled}");
            return;
        }

        // The hub handler needs the server communication, which exists once the user is logged in.
        if (_eventHubHandler == null && ServerCommunicationManagement.Instance != null)
        {
            _eventHubHandler = new EventHubHandler();
            _eventHubHandler.InitHubEvents();
            Dependencies.ServerCommunication.ApiInitialized += OnApiInitialized;
            Dependencies.ServerCommunication.ApiIsConnected += OnApiIsConnected;
        }

        AddEventToQueue(EventNames.CallServiceStarted);
    }

    public virtual void Stop()
    {
        if (_eventHubHandler != null)
        {
            _eventHubHandler.CleanHub();
            _eventHubHandler = null;
            Dependencies.ServerCommunication.ApiInitialized -= OnApiInitialized;
            Dependencies.ServerCommunication.ApiIsConnected -= OnApiIsConnected;
        }

        AddEventToQueue(EventNames.CallServiceStopped);
    }

    public virtual void Restart()
    {
        Stop();
        Start();
    }

    private void OnApiInitialized() => AddEventToQueue(EventNames.ApiInitialized);

    private void OnApiIsConnected() => AddEventToQueue(EventNames.ApiIsConnected);

    public async Task<bool> GetIsSoftphoneAvailableAsync(CancellationToken ct = default)
    {
        if (!IsSoftphoneSupported || !IsSoftPhoneEnabled || Dependencies.ServerCommunication?.ApiClient == null)
        {
            return false;
        }

        try
        {
            return await Dependencies.ServerCommunication.ApiClient.IsApiConnected();
        }
        catch (Exception e)
        {
            Log.Error2(e);
            return false;
        }
    }

    public void SetSoftPhoneForUserIsEnabled(bool isEnabled)
    {
        // Enabled again (a device list after a new login) starts a stopped service; Start is ignored outside NotInService.
        if (IsSoftPhoneEnabled == isEnabled && !isEnabled)
        {
            return;
        }

        IsSoftPhoneEnabled = isEnabled;
        if (isEnabled)
        {
            Start();
        }
        else
        {
            Stop();
        }
    }

    /// <summary>
    /// The platform sets the media library's licence here, before the server is contacted.
    /// </summary>
    public virtual void SetLicense()
    {
    }

    public virtual void OnIpV6UsageChanged(bool useIpV6)
    {
        UseIpV6 = useIpV6;
    }

    #endregion

    #region Events queue

    public void AddEventToQueue(EventNames eventName, object data = null)
    {
        _eventsQueue.AddItem((eventName, data));
    }

    public virtual void OnReceivedPingEvent(Guid eventGuid)
    {
        Dependencies.ServerCommunication?.ApiClient?.TelephonyPong(eventGuid).Forget();
    }

    public virtual void OnIncomingVoipPush(CallSignallingPushDto push)
    {
        Log.Info2($"Push for call {push?.CallId}");
        AddEventToQueue(EventNames.OnIncomingVoipPush, push);
    }

    public void InvokeCallStateChanged() => CallStateChanged?.Invoke();

    public virtual void OnStateChanged()
    {
        var state = CurrentState;
        if (state == MultiState.LineInService && _lastState != MultiState.LineInService)
        {
            CallServiceInitialized?.Invoke();
        }

        _lastState = state;

        StateChanged?.Invoke();
    }

    #endregion

    #region Calls

    /// <summary>
    /// Creates the platform's call object.
    /// </summary>
    protected abstract ICall GetCallObject(Guid id, bool incoming, string number, string partner, CallCapability capabilities);

    public ICall CreateCall(Guid id, bool incoming, string number, string partner, CallCapability capabilities = CallCapability.Empty)
    {
        var call = GetCallObject(id, incoming, number, partner, capabilities);
        call.PropertyChanged += (sender, args) =>
        {
            if (args.PropertyName == nameof(ICall.State))
            {
                InvokeCallStateChanged();
            }
        };
        call.Partner.ContentChanged += (sender, args) => OnCallPartnerChanged(id);
        return call;
    }

    /// <summary>
    /// Adds the call, or returns the one already known under this id, with partner data brought up
    /// to date. An early call of the same id becomes the active call.
    /// </summary>
    public virtual ICall CreateSingleActiveCall(Guid callId, bool isInbound, string clientLookup, string partnerName = null, CallCapability capabilities = CallCapability.Empty)
    {
        var (call, changeType) = _calls.AddCall(
            callId,
            id => CreateCall(id, isInbound, clientLookup, partnerName, capabilities),
            existing =>
            {
                existing.Partner.TryToChange(partnerName, clientLookup);
                return existing;
            });

        if (changeType == CallChangeActionType.CallAdded)
        {
            if (_selectedCallId == Guid.Empty || _calls.FindCall(_selectedCallId) == null)
            {
                ChangeSelectedCall(callId);
            }

            if (isInbound)
            {
                OnNewIncomingCall(callId, clientLookup, partnerName);
            }
        }
        else
        {
            OnCallPartnerInfosChangedAsync(callId, clientLookup, partnerName).Forget();
        }

        return call;
    }

    public ICall CreateEarlyCall(Guid id)
    {
        var (call, _) = _calls.TryAddCall(id, callId => CreateCall(callId, true, null, null));
        return call;
    }

    public bool IsEarlyCall(ICall call) => _calls.IsEarlyCall(call);

    protected ICall FindCall(Guid callId) => _calls.FindAnyCall(callId);

    protected bool HasActiveCall() => _calls.Any();

    protected bool HasEarlyCall() => _calls.HasEarlyCall();

    /// <summary>
    /// The only call, or null when there is none or more than one.
    /// </summary>
    protected ICall TryGetSingleCall()
    {
        var calls = Calls;
        return calls.Count == 1 ? calls[0] : null;
    }

    /// <summary>
    /// True when the call is already known, so a repeated push creates nothing.
    /// </summary>
    protected bool CheckDuplicateCall(Guid callId)
    {
        var duplicate = FindCall(callId) != null;
        if (duplicate)
        {
            Log.Info2($"Call {callId} is already known");
        }

        return duplicate;
    }

    public void ChangeSelectedCall(Guid value)
    {
        if (_selectedCallId == value)
        {
            return;
        }

        _selectedCallId = value;
        SelectedCallChanged?.Invoke();
    }

    public async Task RemoveCallAsync(ICall call)
    {
        if (call == null)
        {
            return;
        }

        OnRemovingCall(call.Id);
        _calls.RemoveCall(call.Id);
        (call as Call)?.Dispose();

        if (_selectedCallId == call.Id)
        {
            ChangeSelectedCall(_calls.FirstOrDefault()?.Id ?? Guid.Empty);
        }

        OnCallEnded(call.Id);

        if (!_calls.Any() && !_calls.HasEarlyCall())
        {
            await OnStopLocalMediaAsync();
            await DeactivateAudioSessionAsync();
            AddEventToQueue(EventNames.AllCallsRemoved);
        }
    }

    public virtual void OnRemovingCall(Guid id)
    {
        Log.Info2($"Removing call {id}");
    }

    protected virtual void OnNewIncomingCall(Guid callId, string partnerNumber, string partnerName)
    {
        ShowSoftPhoneView(ShowViewType.DueToIncommingCall);
    }

    protected virtual Task OnCallPartnerInfosChangedAsync(Guid callId, string partnerNumber, string partnerName)
        => Task.CompletedTask;

    protected virtual void OnCallPartnerChanged(Guid callId)
    {
        CallPartnerChanged?.Invoke();
    }

    public void SetPartner(Guid callId, string displayName, string number)
    {
        var call = FindCall(callId);
        if (call != null && call.Partner.TryToChange(displayName, number))
        {
            OnCallPartnerInfosChangedAsync(callId, number, displayName).Forget();
        }
    }

    public virtual void OnCallStarted(Guid callId)
    {
        _environmentManager.StopOutgoingRingtone();
        _environmentManager.Start_CallConnectedTone();
        CallStarted?.Invoke();
    }

    public virtual void OnCallEnded(Guid callId)
    {
        _environmentManager.StopOutgoingRingtone();
        try
        {
            _environmentManager.Start_EndCalTone();
        }
        catch (Exception e)
        {
            Log.Error2(e);
        }

        CallEnded?.Invoke(new CallEventArgs { CallId = callId });
    }

    public virtual void PrepareToEndCall(Guid id)
    {
        Log.Info2($"Call {id}");
    }

    public virtual void OnCallHeld(Guid callId)
    {
        FindCall(callId)?.OnHeld().Forget();
        InvokeCallStateChanged();
    }

    public virtual void OnCallUnheld(Guid callId)
    {
        FindCall(callId)?.OnUnheld().Forget();
        InvokeCallStateChanged();
    }

    public virtual void OnWebRTCStateChanged(Call call) => InvokeCallStateChanged();

    public virtual void OnAudioStreamStateChanged(Call call)
    {
        AudioStreamStateChanged?.Invoke();
        AddEventToQueue(EventNames.AudioStreamStateChanged, new CallEvent { CallId = call.Id });
    }

    public virtual void OnCallConnectionStateChanged(Call call)
    {
        AddEventToQueue(EventNames.CallConnectionStateChanged, new IceConnectionStateChangedEventArgs
        {
            CallId = call.Id,
            IceConnectionState = call.IceConnectionState
        });
    }

    public virtual void OnDtmfToneChange(string newTone) => DtmfToneChanged?.Invoke();

    public virtual void OnFirstAudioFrameReceived(ICall call)
    {
        Log.Info2($"First audio frame of call {call?.Id}");
        _environmentManager.StopOutgoingRingtone();
    }

    #endregion

    #region User commands

    public virtual void Dial(string number)
    {
        var command = _dialCommands.Parse(number);
        if (command != null)
        {
            try
            {
                _dialCommands.Execute(command);
            }
            catch (ApplicationException e)
            {
                Log.Info2(e.Message);
            }

            return;
        }

        AddEventToQueue(EventNames.Dial, number);
    }

    public void AcceptCall(Guid callId)
    {
        ChangeSelectedCall(callId);
        AddEventToQueue(EventNames.UserAcceptedCall, new CallEvent { CallId = callId });
    }

    public virtual void AcceptSingleCall()
    {
        var call = Calls.FirstOrDefault(x => x.IsReadyForAccepting());
        if (call != null)
        {
            AcceptCall(call.Id);
        }
    }

    /// <summary>
    /// Accepts the call that Call.Accept has just marked as accepted (so it no longer counts as ready for accepting).
    /// </summary>
    public bool TryToAcceptCall(ICall call)
    {
        if (call == null)
        {
            return false;
        }

        AcceptCall(call.Id);
        return true;
    }

    public void Reject(Guid callId)
    {
        PrepareToEndCall(callId);
        AddEventToQueue(EventNames.UserRejectedCall, new CallEvent { CallId = callId });
    }

    public void RejectSingleCall()
    {
        var call = Calls.FirstOrDefault(x => x.IsReadyForRejecting());
        if (call != null)
        {
            Reject(call.Id);
        }
    }

    public void TryToDisconnecting(Guid callId)
    {
        PrepareToEndCall(callId);
        AddEventToQueue(EventNames.DisconnectingCall, new CallEvent { CallId = callId });
    }

    public void TryToDisconnectSingleCall()
    {
        var call = SelectedCall;
        if (call != null && call.Id != Guid.Empty)
        {
            TryToDisconnecting(call.Id);
        }
    }

    public void Hold(Guid callId) => AddEventToQueue(EventNames.UserHoldedCall, new CallEvent { CallId = callId });

    public void Unhold(Guid callId) => AddEventToQueue(EventNames.UserUnholdedCall, new CallEvent { CallId = callId });

    /// <summary>
    /// Swaps to the held call when exactly one call is connected and another is on hold.
    /// </summary>
    public bool SwapHold()
    {
        var held = Calls.FirstOrDefault(x => x.State == MonoState.OnHold);
        if (held == null || !Calls.Any(x => x.State == MonoState.Connected))
        {
            return false;
        }

        return SwapHold(held.Id);
    }

    public bool SwapHold(Guid callId)
    {
        if (FindCall(callId) == null)
        {
            return false;
        }

        ChangeSelectedCall(callId);
        AddEventToQueue(EventNames.UserSwapToCall, callId);
        return true;
    }

    public bool ConsultationTransfer()
    {
        if (Calls.Count < 2)
        {
            return false;
        }

        AddEventToQueue(EventNames.ConsultationTransfer);
        return true;
    }

    public bool SetMute(bool isMuted)
    {
        _isMuted = isMuted;
        var result = true;
        foreach (var call in Calls)
        {
            result &= call.SetMute(isMuted);
        }

        return result;
    }

    #endregion

    #region Media and audio

    public virtual Task ReconnectCallAsync(Guid callId, List<StunTurnServerDto> stunTurnServers, CancellationToken cancellationToken)
        => FindCall(callId)?.ResetMediaAsync() ?? Task.CompletedTask;

    /// <summary>
    /// The platform builds the media connection of the call here.
    /// </summary>
    public virtual Task CreateCallConnectionAsync(ICall activeCall, IEnumerable<StunTurnServerDto> stunTurnServers)
        => Task.CompletedTask;

    /// <summary>
    /// The platform override creates the local media first and then calls this.
    /// </summary>
    public virtual Task CreateLocalMediaAsync()
    {
        if (!IsLocalMediaCreated)
        {
            IsLocalMediaCreated = true;
            AddEventToQueue(EventNames.LocalMediaCreated);
        }

        return Task.CompletedTask;
    }

    public virtual Task OnStartLocalMediaAsync()
    {
        IsLocalMediaStarted = IsLocalMediaCreated;
        return Task.CompletedTask;
    }

    public virtual Task OnStopLocalMediaAsync()
    {
        IsLocalMediaStarted = false;
        IsLocalMediaCreated = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The platform activates the audio session on its own thread and then calls
    /// OnAudioSessionActivated; by default that happens at once.
    /// </summary>
    public virtual void PrepareWaitingForActivateAudioSession()
    {
        OnAudioSessionActivated();
    }

    /// <summary>
    /// A platform that must activate the audio session on its main thread queues
    /// ActivateAudioSessionInMainThread; it is done there, in the order of the queue.
    /// </summary>
    private Task ActivateAudioSessionInMainThread()
    {
        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(OnAudioSessionActivated);
        return Task.CompletedTask;
    }

    protected void OnAudioSessionActivated()
    {
        try
        {
            Audio.Instance?.StartCall();
        }
        catch (Exception e)
        {
            Log.Error2(e);
        }

        _audioSessionActivated.TrySetResult(true);
        AddEventToQueue(EventNames.AudioSessionActivated);
    }

    public async Task<bool> WaitForActivatedAudioSessionAsync()
    {
        var activated = _audioSessionActivated.Task;
        if (!activated.IsCompleted)
        {
            PrepareWaitingForActivateAudioSession();
        }

        return await Task.WhenAny(activated, Task.Delay(AudioSessionTimeout)) == activated;
    }

    public virtual Task DeactivateAudioSessionAsync()
    {
        _audioSessionActivated = NewCompletionSource();
        try
        {
            Audio.Instance?.EndCall();
        }
        catch (Exception e)
        {
            Log.Error2(e);
        }

        return Task.CompletedTask;
    }

    public virtual async Task<bool> ExpectMicrophonePermissionAsync(bool requestFromUi = false, string requestCode = "")
    {
        bool granted;
        try
        {
            granted = PermissionManager.Instance != null
                && await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Microphone, requestFromUi, requestCode);
        }
        catch (Exception e)
        {
            Log.Error2(e);
            granted = false;
        }

        _microPermission?.TrySetResult(granted);
        return granted;
    }

    /// <summary>
    /// The permission can only be asked for once the softphone view is shown; WaitForMicroPermissionAsync
    /// then waits for that answer.
    /// </summary>
    protected void PrepareWaitingForMicroPermission()
    {
        _microPermission = NewCompletionSource();
    }

    public Task<bool> WaitForMicroPermissionAsync()
    {
        return _microPermission?.Task ?? ExpectMicrophonePermissionAsync(true);
    }

    public virtual void OnAppearSoftPhoneView()
    {
        if (_microPermission is { Task.IsCompleted: false })
        {
            ExpectMicrophonePermissionAsync(true).Forget();
        }
    }

    public virtual void OnHideSoftPhoneView()
    {
    }

    public virtual void ShowSoftPhoneView(ShowViewType dueToUserRequest, bool animated = true)
    {
        var helper = SoftphoneHelper.Instance;
        if (helper == null || dueToUserRequest == ShowViewType.None)
        {
            return;
        }

        var task = dueToUserRequest switch
        {
            ShowViewType.DueToStartConsultation => helper.DisplayViewConsultation(),
            ShowViewType.DueToStartRedirect => helper.DisplayViewRedirect(),
            _ => helper.DisplayViewSoftphone(animated)
        };
        task.Forget();
    }

    public void PlayOutgoingRingtone() => _environmentManager.PlayOutgoingRingtone();

    public void StopOutgoingRingtone() => _environmentManager.StopOutgoingRingtone();

    public void ReportCallIsBusy() => _environmentManager.PlayBusyTone();

    public void SignalCallRejected(bool start) => _environmentManager.PlayBusyTone(start);

    public void SignalIceConnectionStateInfo(IceConnectionState connectionState)
    {
        if (connectionState == IceConnectionState.Disconnected || connectionState == IceConnectionState.Failed)
        {
            SetMessage(MessageCode.ConnectionLost);
        }
        else if (connectionState == IceConnectionState.Connected || connectionState == IceConnectionState.Completed)
        {
            RemoveMessage(MessageCode.ConnectionLost);
        }
    }

    protected virtual Task LogConnectedDevices() => Task.CompletedTask;

    #endregion

    #region Messages and log

    /// <summary>
    /// Shows the message; with closeAfterSeconds it is taken down again after that time.
    /// </summary>
    public void SetMessage(MessageCode messageCode, int closeAfterSeconds = 0)
    {
        _messageCodes |= messageCode;
        OnNewMessageInfo?.Invoke(messageCode);
        if (closeAfterSeconds > 0)
        {
            Task.Delay(TimeSpan.FromSeconds(closeAfterSeconds)).ContinueWith(_ => RemoveMessage(messageCode));
        }
    }

    public void SetMessage(bool isShown, MessageCode messageCode)
    {
        if (isShown)
        {
            SetMessage(messageCode);
        }
        else
        {
            RemoveMessage(messageCode);
        }
    }

    public void RemoveMessage(MessageCode messageCode)
    {
        if ((_messageCodes & messageCode) == 0)
        {
            return;
        }

        _messageCodes &= ~messageCode;
        OnRemovedMessageInfo?.Invoke(messageCode);
    }

    public void AddLogEntry(string logEntry, Guid? callId = null)
    {
        Log.AddLogEntry(callId.HasValue ? $"[{callId}] {logEntry}" : logEntry);
    }

    public void SendLogsToServer(Guid callId)
    {
        var entries = Log.GetLogEntries();
        if (!string.IsNullOrEmpty(entries))
        {
            Dependencies.ServerCommunication?.ApiClient?.AddCallLogEntry(callId, entries).Forget();
        }
    }

    #endregion

    private static TaskCompletionSource<bool> NewCompletionSource()
        => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
}
