namespace CALBEREL.SoldeTor.Localization
{
    /// <summary>
    /// Defines the codes of the messages displayed to the user.
    /// </summary>
    [System.Flags]
    public enum MessageCode
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        NoError = 0,

        /// <summary>
        /// A proper connection could not be established.
        /// </summary>
        PoorConnection = 1,
        /// <summary>
        /// Each code is a distinct power of two, so several can be combined with bitwise OR in one
        /// value; a new code must take the next unused bit (65536), or combined values become
        /// ambiguous.
        /// </summary>
        CallRejected = 2,
        CallCannotConnect = 4,
        ConnectionLost = 8,
        PoorSignallingConnection = 16,
        ApiError = 32,
        NoAnswer = 64,
        GeneralError = 128,
        NoMicrophone = 256,
        ConsultationFailed = 512,
        SoftphoneNotFound = 1024,
        SoftphoneNotInService = 2048,
        CallNotFound = 4096,
        InvalidCallStateCapability = 8192,
        InvalidDestinationNumber = 16384,
        /// <summary>
        /// The highest code; the sixteen bits set together give 65535.
        /// </summary>
        OutboundCallFailed = 32768,

        /// <summary>
        /// Codes of the softphone engine; each takes the next bit.
        /// </summary>
        AppServiceDisconnected = 1 << 16,
        AppOutgoingCall = 1 << 17,
        WebRtcMediaServerApiError = 1 << 18,
        WebRtcMediaUdpTimeout = 1 << 19,
        REQUEST_FAILED = 1 << 20,
        ConnectionToCallPartnerFailed = 1 << 21,
        ON_HOLD_FAILED = 1 << 22,
        CallStateTryUnholdingOnServerFailed = 1 << 23,
        SOFTPHONE_RELEASE_COMPLETE = 1 << 24,
        ReframeMuteCtrlTitle = 1 << 25,
        NetworkDisturbed_no_audio = 1 << 26,
        ExceptionManager_RejectFailed = 1 << 27,
        DisconnectionRejected = 1 << 28,

        /// <summary>
        /// Older names of the codes above.
        /// </summary>
        Empty = NoError,
        None = NoError,
        LblNone = NoError,
        CallFailedSignalling = PoorSignallingConnection,
        Call_cannot_connect = CallCannotConnect,
        Call_timeout = NoAnswer,
        MicConnectionLost = NoMicrophone,
        Fatal = GeneralError,
        ApiUnavailable = ApiError,
        SoftphoneInOutOfService = SoftphoneNotInService,
        InvalidCallState = InvalidCallStateCapability,
        SOFTPHONE_OUTBOUND_CALL_FAILED = OutboundCallFailed,
    }
}
