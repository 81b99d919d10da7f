/*
 * Shared enumerations for the server models: call capabilities as combinable bit flags, call and
 * presence states, forwarding options, device kinds and result codes of telephony requests.
 * Several enums give a second name to an existing value, so both names compare equal.
 */
using System;

namespace SoldeTor.Utility.Server.Models
{
    /// <summary>
    /// Each capability is a distinct power of two, so a call's capabilities combine with | and are
    /// tested with &amp;; for example CanDial | CanHold is 1 + 32 = 33.
    /// </summary>
    [Flags]
    public enum CallCapability
    {
        Empty = 0,

        CanDial = 1,

        CanDrop = 2,

        CanAnswer = 4,

        CanRedirect = 8,

        CanBlindTransfer = 16,

        CanHold = 32,

        CanUnhold = 64,

        CanStartConsultation = 128,

        CanSwapHold = 256,

        CanConsultationTransfer = 512,

        CanRetrieve = 1024,

        CanSendDtmf = 2048,

        /// <summary>
        /// All ORs the twelve single bits from 1 through 2048, giving 4095.
        /// </summary>
        All = CanDial | CanDrop | CanAnswer | CanRedirect | CanBlindTransfer | CanHold | CanUnhold | CanStartConsultation | CanSwapHold | CanConsultationTransfer | CanRetrieve | CanSendDtmf,

        /// <summary>
        /// These names reuse existing values, so Reject, CanHangup and CanDisconnect all equal
        /// CanDrop (2), and ToString on such a value may return any of the names that share it.
        /// </summary>
        None = Empty,
        Accept = CanAnswer,
        Reject = CanDrop,
        CanHangup = CanDrop,
        CanDisconnect = CanDrop,
        CanDeflect = CanRedirect,
        CanTransfer = CanBlindTransfer
    }

    public enum CallForwardingNumberType
    {
        Any = 0,
        Office = 1,
        Mobile = 2,
        HomeOffice = 3,
        Private = 4,
        Voicemail = 5,
        Custom = 6
    }

    public enum CallForwardingType
    {
        Off = 0,
        DoNotDisturb = 1,
        AllCalls = 2,
        InternalCalls = 3,
        ExternalCalls = 4,
        /// <summary>
        /// None and Manual are second names for Off and AllCalls, while Automatic and FollowMe have
        /// values of their own.
        /// </summary>
        None = Off,
        Manual = AllCalls,
        Automatic = 5,
        FollowMe = 6
    }

    public enum CallState
    {
        Unknown = 0,

        Dialing = 1,

        Signalling = 2,

        Connected = 3,

        OnHold = 4,

        Idle = 5,

        New = 6,

        Busy = 7,

        Dialtone = 8,

        Disconnected = 9,

        Failed = 10,

        /// <summary>
        /// Not sent by the server: the app's value for a call the server could not report.
        /// </summary>
        NotFound = -1
    }

    public enum NamedServer
    {
        Unknown = 0,

        Server1 = 1,

        Server2 = 2,

        Server3 = 3,

        Server4 = 4,

        Jade = 5,

        None = Unknown
    }

    /// <summary>
    /// No member has the value 4, and Unknown, Away and Invisible are second names for None,
    /// BeRightBack and LoggedOff.
    /// </summary>
    public enum PresenceState
    {
        None = 0,

        Available = 1,

        Busy = 2,

        BeRightBack = 3,

        DoNotDisturb = 5,

        Unavailable = 6,

        LoggedOff = 7,

        Unknown = None,

        Away = BeRightBack,

        Invisible = LoggedOff
    }

    public enum StunTurnServerType
    {
        Stun = 0,

        Turn = 1,

        TurnSecure = 2,

        Xirsys = 3
    }

    public enum TelephonyDeviceArrows
    {
        UpAndDown = 0,

        UpAndDownGrayed = 1,

        Up = 2
    }

    public enum TelephonyDeviceType
    {
        Unknown = 0,

        Cti = 1,

        Softphone = 2,

        SoftphoneMobile = 3,

        Office = 4,

        Mobile = 5,

        Homeoffice = 6,

        Custom1 = 7,

        Custom2 = 8
    }

    /// <summary>
    /// In this and the other result enums zero is Succeeded, so an unassigned field of the type
    /// reads as success.
    /// </summary>
    public enum GetTelephonyDeviceResult
    {
        Succeeded = 0,

        Failed = 1,

        DeviceNotFound = 2,

        DeviceNotInService = 3,

        TelephonyServiceNotConnected = 4,

        DeviceNotActiveOnAnyClient = 5
    }

    public enum GetCallForwardingResult
    {
        Succeeded = 0,

        Failed = 1,

        DeviceNotFound = 2,

        TelephonyServiceNotConnected = 3
    }

    public enum GetParallelRingingResult
    {
        Succeeded = 0,

        Failed = 1,

        DeviceNotFound = 2,

        TelephonyServiceNotConnected = 3
    }

    public enum SetActiveTelephonyDeviceResult
    {
        Succeeded = 0,

        Failed = 1,

        DeviceNotFound = 2,

        TelephonyServiceNotConnected = 3,

        PhoneCallInProgress = 4
    }

    public enum SetParallelRingingResult
    {
        Succeeded = 0,

        Failed = 1,

        DeviceNotFound = 2,

        TelephonyServiceNotConnected = 3
    }
}
