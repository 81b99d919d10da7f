using System.Linq;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents
{
    /// <summary>
    /// Several members have explicit values (7, 36, 43), so their numbers are fixed; the members
    /// after each one follow on from it. Insert new names only at the end so existing values do not
    /// move.
    /// </summary>
    public enum EventNames
    {
        Unknown,

        /// <summary>
        /// Event hub is closed
        /// </summary>
        EventHubClosed,

        /// <summary>
        /// Event hub is reconnecting.
        /// </summary>
        EventHubReconnecting,

        /// <summary>
        /// Event hub is connected
        /// </summary>
        EventHubConnected,

        /// <summary>
        /// Indictates each stage of media connection establishing 
        /// </summary>
        CallConnectionStateChanged,

        /// <summary>
        /// VoIP push receiving when app is in background
        /// </summary>
        OnIncomingVoipPush = 7,

        /// <summary>
        /// Number 8 follows from OnIncomingVoipPush = 7.
        /// </summary>
        SoftphoneStateChanged,

        CallStateChanged,

        ConfigSectionChanged,

        OutboundCallInitialized,

        InboundCallInitialized,

        SdpReceived,

        CallPartnerChanged,

        UserAcceptedCall,

        UserRejectedCall,

        CallServiceStopped,

        CallServiceStarted,

        /// <summary>
        /// Disconnecting using might been in progress.
        /// </summary>
        DisconnectingCall,

        Dial,
        AudioStreamStateChanged,

        /// <summary>
        /// True, when softphone and call sessions are ready for audio connectivity.
        /// </summary>
        AudioSessionActivated,

        LocalMediaCreated,

        CallConnectionCreated,

        /// <summary>
        /// Raised when accept is requested for a call that is already accepted.
        /// </summary>
        AcceptingAlreadyAccepted,

        AcceptingFailed,

        /// <summary>
        /// Waiting too long for CallState switch to Connected
        /// </summary>
        AcceptingStateTimeOut,

        DialingFailed,

        DialingStateTimeout,
        DisconnectingStateTimeout,
        ErrorStateRetry,
        OpenSoftphoneFailed,
        GetSoftphoneStateFailed,
        GetSoftphoneStateSucceed,

        /// <summary>
        /// Call has been ended on API server, but it is exists on device.
        /// </summary>
        CallInWrongStateOnServer = 36,

        /// <summary>
        /// Softphone is waiting too long for getting early sdp
        /// </summary>
        SignalingTimeoutReached,
        SdpFromXccProcessingFailed,

        SdpFromXccProcessingSucceed,
        LineOutTimeOut,
        AllCallsRemoved,

        /// <summary>
        /// Early sdp event arrived
        /// </summary>
        EarlySdpReceived = 43,
        UserHoldedCall,
        UserUnholdedCall,
        OutboundCallCreated,
        InitializeCall,
        DisposeCall,
        /// <summary>
        /// ApiTimeOut and ApiException report failures of server API calls.
        /// </summary>
        ApiTimeOut,
        ApiException,

        RejectingStateTimeout,

        HoldingStateTimeout,
        UnholdingStateTimeout,
        RepairStateTimeOut,

        /// <summary>
        /// On reject from Accepting state has timouted.
        /// </summary>
        RejectedStateTimeout,

        /// <summary>
        /// Request for another parallel call on the same line
        /// </summary>
        StartConsultation,

        ConsultationFailed,
        ConsultationTransfer,
        ConsultationTransferFailed,

        /// <summary>
        /// Call removed from call list
        /// </summary>
        CallNotFound,
        
        UserSwapToCall,
        
        /// <summary>
        /// Move call to another line.
        /// </summary>
        Redirect,
        CallIsOnHold,
        ApiInitialized,
        
        /// <summary>
        /// Failed to establish connection to outgoung number
        /// </summary>
        OutboundCallFailed,
        ApiIsConnected,

        MediaConnectionCancelled,

        /// <summary>
        /// Event for reopen softphone view only.
        /// </summary>
        ReopenSoftphone,
        Multi_DestroyAndReInitialize = ReopenSoftphone,
        
        MicrophonePermissionFailed,

        GetCallFinished,

        RetryRepair,

        OpeningSoftphoneStateTimeout,
        AnyMonoStateStopped,
        CallStateChangedForMonoState,
        CallOrMissedCallRequest,

        /// <summary>
        /// The platform asks for the audio session to be activated on its main thread.
        /// </summary>
        ActivateAudioSessionInMainThread,
    }
}
