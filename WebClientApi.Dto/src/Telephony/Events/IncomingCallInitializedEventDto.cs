/*
 * Incoming call event adding SDP data and a STUN/TURN server list to the call, event and session
 * Guids of its base.
 */
using System.Collections.Generic;

using WebClientApi.Dto.Configuration.ReplyDtos;

namespace WebClientApi.Dto.Telephony.Events
{
    public class IncomingCallInitializedEventDto : TelephonyCallEventDtoBase
    {
        public override string EventName => TelephonyEventNames.INCOMING_CALL_INITIALIZED;

        public string SdpDataXcc { get; set; }

        public List<StunTurnServerReplyDto> StunTurnServers { get; set; }
    }
}
