/*
 * Request starting renegotiation of a WebRTC session with new SDP data.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class StartWebRtcRenegotiationRequestDto
    {
        public Guid SessionGuid { get; set; }

        public Guid UserGuid { get; set; }

        public string SdpData { get; set; }
    }
}
