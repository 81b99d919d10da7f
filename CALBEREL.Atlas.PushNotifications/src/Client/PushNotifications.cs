/*
 * Defines the enumerations shared by the push notification code: target platforms, delivery
 * services, call announcement modes, call types and message types, plus a module identifier
 * constant. The flag enums give each kind its own bit, so one value can carry several kinds at
 * once. The alias names reuse the numbers of the members they point to and carry no EnumMember
 * mark.
 */
using System.Runtime.Serialization;

namespace CALBEREL.Atlas.PushNotifications.Client
{
    [DataContract]
    public enum PNPlatforms
    {
        [EnumMember]Unknown,
        [EnumMember]Android,
        [EnumMember]iOS,
        [EnumMember]WindowsPhone,

        // Older names of the same values.
        ANDROID = Android,
        IOS = iOS,
        None = Unknown,
        Undefined = Unknown
    }

    /// <summary>
    /// Each service is a separate bit, so a device reachable through Apns and Fcm is 1 | 4 = 5, and
    /// None (0) means no service.
    /// </summary>
    [DataContract, System.Flags]
    public enum PNServices
    {
        [EnumMember]Apns = 1,
        [EnumMember]Avs = 2,
        [EnumMember]Fcm = 4,
        [EnumMember]Wns = 8,
        [EnumMember]None = 0
    }

    /// <summary>
    /// Not a flags enum: a value is exactly one of the two modes.
    /// </summary>
    public enum PNCallAnnouncementModes { OneStep, TwoSteps }

    [DataContract, System.Flags]
    public enum PNCallTypes
    {
        [EnumMember]Unknown = 0,
        /// <summary>
        /// External, Incoming and Outgoing are bits 5, 6 and 7 (32, 64 and 128), so an incoming
        /// external call is 96.
        /// </summary>
        [EnumMember]External = (1 << 5),
        [EnumMember]Incoming = 64,
        [EnumMember]Outgoing = 128,
        [EnumMember]Main = (1 << 28),
        /// <summary>
        /// Marks an alternate number of a call announcement; such entries expire after a while.
        /// </summary>
        [EnumMember]CallTypeHasInterrupts = (1 << 29),

        // Older name of the same value.
        CallTypeNone = Unknown
    }


    [DataContract, System.Flags]
    public enum PNMessageTypes
    {
        [EnumMember]Unknown = 0,
        [EnumMember]Call = 1,
        [EnumMember]Fax = 2,
        [EnumMember]IM = 4,
        [EnumMember]Voicemail = 8,
        [EnumMember]Meeting = 16,
        [EnumMember]Reminder = 32,
        /// <summary>
        /// All is 0x3F = 1 + 2 + 4 + 8 + 16 + 32, the six types from Call to Reminder only; it
        /// leaves out every type from bit 16 upward.
        /// </summary>
        [EnumMember]All = 0x3F,
        [EnumMember]CallAnnouncement = (1 << 16),
        [EnumMember]CallSignalling = (1 << 17),
        /// <summary>
        /// Combines bits 16 and 17, 65536 | 131072 = 196608.
        /// </summary>
        [EnumMember]AllBackground = CallAnnouncement | CallSignalling,
        [EnumMember]IncomingMessage = (1 << 18),
        [EnumMember]ReadMessage = (1 << 19),
        [EnumMember]TextMessage = (1 << 20),
        [EnumMember]PresenceChanged = (1 << 21),
        [EnumMember]ServerStatus = (1 << 22),
        [EnumMember]ConsolidatedCallAnnouncement = (1 << 23),
        [EnumMember]SofphoneCallAnnouncement = (1 << 24),

        // Older names of the same values.
        None = Unknown,
        Undefined = Unknown,
        VOICEITEM = Call,
        FAXITEM = Fax,
        VOICEMSG = Voicemail,
        CONFERENCE_START = Meeting,
        REMINDER = Reminder,
        /// <summary>
        /// Softphone aliases CallSignalling (bit 17), not SofphoneCallAnnouncement (bit 24).
        /// </summary>
        Softphone = CallSignalling
    }


    public static class PNModule
    {
        public const string ModuleId = "PushNotificationsModule";
    }
}
