/*
 * Request for a user to close the WebRTC session given by Guid.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class CloseWebRtcSessionRequestDto
    {
        public Guid SessionGuid { get; set; }
        public Guid UserGuid { get; set; }
    }
}
