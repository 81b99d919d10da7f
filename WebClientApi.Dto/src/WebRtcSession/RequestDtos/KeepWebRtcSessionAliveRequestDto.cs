/*
 * Keep-alive request for a user's WebRTC session.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class KeepWebRtcSessionAliveRequestDto
    {
        public Guid SessionGuid { get; set; }

        public Guid UserGuid { get; set; }
    }
}
