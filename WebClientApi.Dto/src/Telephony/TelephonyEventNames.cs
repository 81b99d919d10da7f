/*
 * Name constants returned by the EventName overrides of the telephony event DTOs.
 */
namespace WebClientApi.Dto.Telephony
{
    public class TelephonyEventNames
    {
        /// <summary>
        /// Being const, these values are copied into any assembly that uses them, so changing one
        /// needs those assemblies rebuilt too.
        /// </summary>
        public const string INCOMING_CALL_INITIALIZED = "IncomingCallInitialized";
        public const string OUTGOING_CALL_INITIALIZED = "OutgoingCallInitialized";
        public const string SOFTPHONE_STATE_CHANGED = "SoftphoneStateChanged";
        public const string MUTE_STATE_CHANGED = "MuteStateChanged";
        public const string CALL_PARTNER_CHANGED = "CallPartnerChanged";
        public const string CALL_REMOVED = "CallRemoved";
        /// <summary>
        /// The value is plural, CallsOnTheLineChanged, and is returned by CallsOnTheLineChangedDto.
        /// </summary>
        public const string CALL_ON_THE_LINE_CHANGED = "CallsOnTheLineChanged";
        public const string CALL_STATE_CHANGED = "CallStateChanged";
        public const string SDP_RECEIVED = "SdpReceived";

        /// <summary>
        /// Returned by PingDto.
        /// </summary>
        public const string PING = "Ping";
    }
}
