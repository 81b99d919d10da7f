/*
 * Declares the enums the client API exchanges: result codes for each operation, states for calls,
 * devices, presence and forwarding, and a flags set of call capabilities. Only CallStateCapability
 * assigns explicit numbers, so every other member's value is its position counted from 0, and the
 * first member is what an unset field holds. Each enum whose name ends in Result opens with
 * Succeeded and Failed and then adds reasons of its own. The same member name can sit at different
 * positions in different enums, so a number only has meaning together with its enum type.
 */
using System;

namespace SoldeTor.Utility.ClientApiDtos
{
    /// <summary>
    /// Result enums below are serialized by ordinal; Succeeded is always 0, so appending values
    /// keeps old numbers, while reordering changes them.
    /// </summary>
    public enum AddOrUpdateJwtRefreshTokenResult
    {
        Succeeded,
        Failed,
        /// <summary>
        /// UserNotFound is 2.
        /// </summary>
        UserNotFound
    }

    public enum  AnswerResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallAlreadyAccepted,
        /// <summary>
        /// Here InvalidCallStateCapability is 5 and CallNotFound is 6, while BlindTransferResult
        /// orders them the other way round (CallNotFound 4, InvalidCallStateCapability 5), so codes
        /// cannot be compared as raw numbers across operations.
        /// </summary>
        InvalidCallStateCapability,
        CallNotFound
    }

    public enum AuthenticationResult
    {
        Succeeded,
        Failed
    }

    public enum BlindTransferResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        /// <summary>
        /// CallNotFound is 4 in this enum.
        /// </summary>
        CallNotFound,
        InvalidCallStateCapability,
        InvalidDestinationNumber
    }

    public enum CallForwardingNumberType
    {
        /// <summary>
        /// Any is 0, so an unset number type means any number.
        /// </summary>
        Any,
        Office,
        Mobile,
        HomeOffice,
        Private,
        Voicemail
    }

    public enum CallForwardingType
    {
        /// <summary>
        /// Off is 0, so a default CallForwardingType means forwarding is off.
        /// </summary>
        Off,
        DoNotDisturb,
        AllCalls,
        InternalCalls,
        ExternalCalls
    }

    /// <summary>
    /// Call lifecycle states; Unknown is 0, the default for an unset value.
    /// </summary>
    public enum CallState
    {
        Unknown,
        Dialing,
        Signalling,
        Connected,
        OnHold,
        Idle,
        New,
        Busy,
        Dialtone,
        /// <summary>
        /// Disconnected is 9 and Failed is 10, the last two values.
        /// </summary>
        Disconnected,
        Failed
    }

    /// <summary>
    /// Flags enum: each capability is its own power of two, so several combine in one value, e.g.
    /// CanDrop | CanHold = 2 + 32 = 34.
    /// </summary>
    [Flags]
    public enum CallStateCapability
    {
        /// <summary>
        /// Empty is 0, meaning no action is allowed.
        /// </summary>
        Empty = 0,
        /// <summary>
        /// Test a single capability with a bitwise AND, e.g. (caps &amp;
        /// CallStateCapability.CanDial) != 0; with caps = 34, CanHold gives 32 (set) and CanDial
        /// gives 0 (not set).
        /// </summary>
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
        /// <summary>
        /// All eleven flags OR'ed together give 2047, so a new capability must take the next power
        /// of two, 2048, to avoid overlapping an existing bit.
        /// </summary>
        CanRetrieve = 1024,
    }

    public enum ConsultationTransferResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        OnHoldCallNotFound,
        ConsultationCallNotFound,
        /// <summary>
        /// The on-hold call and the consultation call are checked separately, giving 6 for the
        /// on-hold call and 7 for the consultation call.
        /// </summary>
        InvalidOnHoldCallStateCapability,
        InvalidConsultationCallStateCapability

    }

    public enum CreateAuthorizationTokenResult
    {
        Succeeded,
        Failed
    }

    public enum DialResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        /// <summary>
        /// Dial checks the line's capabilities, not a call's, because no call exists yet.
        /// </summary>
        InvalidLineStateCapability,
        /// <summary>
        /// InvalidCallNumber is 5.
        /// </summary>
        InvalidCallNumber
    }

    public enum DropResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallNotFound,
        InvalidCallStateCapability
    }

    public enum GetCallForwardingResult
    {
        Succeeded,
        Failed,
        DeviceNotFound,
        TelephonyServiceNotConnected
    }

    public enum GetCallResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        /// <summary>
        /// This enum has no CallNotFound, so its values end at 3.
        /// </summary>
        SoftphoneNotInService,
    }

    /// <summary>
    /// This enum has the same members in the same order as GetContactItemResult, but the two are
    /// distinct types; converting between them needs a cast and works only while that order stays
    /// the same.
    /// </summary>
    public enum GetContactItemLiteResult
    {
        Succeeded,
        Failed,
        UserNotFound,
        ContactNotFound
    }

    public enum GetContactItemResult
    {
        Succeeded,
        Failed,
        UserNotFound,
        ContactNotFound
    }

    public enum GetContactListResult
    {
        Succeeded,
        Failed,
        UserNotFound,
        /// <summary>
        /// SizeLimitExceeded is 3.
        /// </summary>
        SizeLimitExceeded
    }

    public enum GetContactListSynchStatusForUserResult
    {
        Succeeded,
        Failed,
        UserNotFound
    }

    public enum GetContactPhotoResult
    {
        Succeeded,
        Failed,
        UserNotFound,
        ContactNotFound,
        NotAllowed
    }

    public enum GetCurrentPresenceResult
    {
        Succeeded,
        Failed,
        NotAllowed,
        /// <summary>
        /// SubscriptionExpiredOrInvalid is 3, matching its position in UnsubscribePresenceResult.
        /// </summary>
        SubscriptionExpiredOrInvalid
    }

    public enum GetJwtRefreshTokenResult
    {
        Succeeded,
        Failed
    }

    public enum GetParallelRingingResult
    {
        Succeeded,
        Failed,
        /// <summary>
        /// NotAvailable is 2; GetParallelRingingResult and SetParallelRingingResult share the same
        /// layout.
        /// </summary>
        NotAvailable,
        TelephonyServiceNotConnected
    }

    public enum GetSoftphoneStateResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound
    }

    public enum GetTelephonyDeviceResult
    {
        Succeeded,
        Failed,
        DeviceNotFound,
        DeviceNotInService,
        TelephonyServiceNotConnected,
        /// <summary>
        /// Returned when the device exists but no client currently has it active.
        /// </summary>
        DeviceNotActiveOnAnyClient
    }

    public enum GetUserDataResult
    {
        Succeeded,
        Failed
    }

    public enum HoldResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallNotFound,
        InvalidCallStateCapability
    }

    public enum MuteState
    {
        /// <summary>
        /// Off is 0, so an unset MuteState means not muted.
        /// </summary>
        Off,
        On
    }

    public enum OpenSoftphoneResult
    {
        Succeeded,
        Failed,
        UserNotFound
    }

    public enum PresenceState
    {
        /// <summary>
        /// None is 0. The speaking and ringing states are each split into an external and an
        /// internal value.
        /// </summary>
        None,
        Available,
        Busy,
        BeRightBack,
        BeRightBackIdle,
        DoNotDisturb,
        Unavailable,
        LoggedOff,
        SpeakingExternal,
        SpeakingInternal,
        RingingExternal,
        RingingInternal
    }

    public enum RedirectResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallNotFound,
        InvalidCallStateCapability,
        InvalidDestinationNumber
    }

    public enum RegisterPushSubscriptionResult
    {
        Succeeded,
        Failed
    }

    public enum ResetUserResult
    {
        Succeeded,
        Failed
    }

    public enum RetrieveResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        /// <summary>
        /// RetrieveResult lists the same members in the same order as ConsultationTransferResult,
        /// so values 0 to 7 match between the two.
        /// </summary>
        OnHoldCallNotFound,
        ConsultationCallNotFound,
        InvalidOnHoldCallStateCapability,
        InvalidConsultationCallStateCapability
    }

    public enum SetActiveTelephonyDeviceResult
    {
        Succeeded,
        Failed,
        DeviceNotFound,
        TelephonyServiceNotConnected,
        /// <summary>
        /// The active device cannot be switched while a call is in progress.
        /// </summary>
        PhoneCallInProgress
    }

    public enum SetCallForwardingResult
    {
        Succeeded,
        Failed,
        DeviceNotFound,
        TelephonyServiceNotConnected,
        InvalidCallNumber
    }

    public enum SetParallelRingingResult
    {
        Succeeded,
        Failed,
        NotAvailable,
        TelephonyServiceNotConnected
    }

    public enum SetUserLanguageResult
    {
        Succeeded,
        Failed
    }

    public enum SoftphoneState
    {
        /// <summary>
        /// OutOfService is 0, so an unset SoftphoneState reads as out of service.
        /// </summary>
        OutOfService,
        InService
    }

    public enum StartConsultationResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallNotFound,
        InvalidCallStateCapability,
        InvalidDestinationNumber
    }

    public enum StartSdpRenegotiationResult
    {
        Succeeded,
        Failed
    }

    public enum SubscribePresenceResult
    {
        Succeeded,
        Failed
    }

    public enum SwapHoldResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        OnHoldCallNotFound,
        ConnectedCallNotFound,
        InvalidOnHoldCallStateCapability,
        InvalidConnectedCallStateCapability,
        /// <summary>
        /// The reasons from NotAuthenticated onward take values 8 to 13 and appear in no other enum
        /// here.
        /// </summary>
        NotAuthenticated,
        CallNotFound,
        CallGuidIdMalformed,
        ContactServiceTimeout,
        TelephonyServiceNotAvailable,
        SubscriptionCannotBeCreated
    }

    /// <summary>
    /// Values describe how the device arrows are shown; UpAndDownGrayed is a disabled form of
    /// UpAndDown.
    /// </summary>
    public enum TelephonyDeviceArrows
    {
        UpAndDown,
        UpAndDownGrayed,
        Up
    }

    public enum UriKind
    {
        /// <summary>
        /// This enum shares its name with System.UriKind. Inside this namespace the local type is
        /// used, but code that imports both System and this namespace must qualify the name.
        /// </summary>
        Unknown,
        UserGuid,
        Vdir,
        PhoneNumber,
        Email,
        Xmpp
    }

    public enum TelephonyDeviceType
    {
        /// <summary>
        /// Unknown is 0 and Custom2 is 8.
        /// </summary>
        Unknown,
        Cti,
        Softphone,
        SoftphoneMobile,
        Office,
        Mobile,
        Homeoffice,
        Custom1,
        Custom2
    }

    public enum TelephonyServiceState
    {
        /// <summary>
        /// Disconnected is 0, so an unset TelephonyServiceState reads as disconnected.
        /// </summary>
        Disconnected,
        Connected
    }

    public enum UnholdResult
    {
        Succeeded,
        Failed,
        SoftphoneNotFound,
        SoftphoneNotInService,
        CallNotFound,
        InvalidCallStateCapability
    }

    public enum UnregisterPushSubscriptionResult
    {
        Succeeded,
        Failed
    }

    public enum UnsubscribePresenceResult
    {
        /// <summary>
        /// The members NotAllowed (2) and SubscriptionExpiredOrInvalid (3) sit at the same
        /// positions as in GetCurrentPresenceResult.
        /// </summary>
        Succeeded,
        Failed,
        NotAllowed,
        SubscriptionExpiredOrInvalid
    }
}
