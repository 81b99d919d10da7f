using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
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
    void AddLogEntry(string logEntry, Guid? callId);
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
    void AddEventToQueue(EventNames eventName, object data);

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
    ICall CreateSingleActiveCall(Guid id, bool inbound, string number, string partner, CallCapability capabilities = CallCapability.None);

    /// <summary>
    /// An early call is made from its id alone, with no number or partner yet; IsEarlyCall tells
    /// such calls apart.
    /// </summary>
    ICall CreateEarlyCall(Guid id);

    ICall CreateCall(Guid id, bool incoming, string number, string partner, CallCapability capabilities = CallCapability.None);
    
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
    ConnectionClosed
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
    Closed = 7
}
