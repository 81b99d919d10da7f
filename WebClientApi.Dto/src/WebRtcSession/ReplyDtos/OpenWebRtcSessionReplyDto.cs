/*
 * Reply to opening a WebRTC session: its Guid and the STUN/TURN servers to use.
 */
using System;
using System.Collections.Generic;

using WebClientApi.Dto.Configuration.ReplyDtos;

namespace WebClientApi.Dto.WebRtcSession.ReplyDtos
{
    public class OpenWebRtcSessionReplyDto
    {
        public Guid SessionGuid { get; set; }

        public List<StunTurnServerReplyDto> Servers { get; set; }
    }
}
