/*
 * Request starting WebRTC negotiation for a session by sending SDP data.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class StartWebRtcNegotiationRequestDto
    {
        public Guid SessionGuid { get; set; }

        public Guid UserGuid { get; set; }

        public string SdpData { get; set; }
    }
}
