/*
 * Outgoing call event adding a STUN/TURN server list to the base call fields; unlike the incoming
 * one it carries no SDP.
 */
using System.Collections.Generic;

using WebClientApi.Dto.Configuration.ReplyDtos;

namespace WebClientApi.Dto.Telephony.Events
{
    public class OutgoingCallInitializedEventDto : TelephonyCallEventDtoBase
    {
        public override string EventName => TelephonyEventNames.OUTGOING_CALL_INITIALIZED;

        public List<StunTurnServerReplyDto> StunTurnServers { get; set; }
    }
}
