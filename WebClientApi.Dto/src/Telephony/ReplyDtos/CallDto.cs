/*
 * Snapshot of one call with its partner, state, SDP data and STUN/TURN servers, used in the array
 * of CallsOnTheLineChangedDto.
 */
using System;
using System.Collections.Generic;

using WebClientApi.Dto.Configuration.ReplyDtos;

namespace WebClientApi.Dto.Telephony.ReplyDtos
{
    public class CallDto
    {
        public Guid CallGuid { get; set; }

        public string PartnerName { get; set; }

        public string PartnerNumber { get; set; }

        public CallState State { get; set; }

        public string SdpDataXcc { get; set; }

        public List<StunTurnServerReplyDto> StunTurnServers { get; set; }
    }
}
