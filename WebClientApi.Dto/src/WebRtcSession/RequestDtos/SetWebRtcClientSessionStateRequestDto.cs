/*
 * Request reporting the client-side state of a user's WebRTC session.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class SetWebRtcClientSessionStateRequestDto
    {
        public Guid SessionGuid { get; set; }

        public Guid UserGuid { get; set; }

        public WebRtcSessionState State { get; set; }
    }
}
