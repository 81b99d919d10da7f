/*
 * Event reporting a WebRTC session's new state for a user, together with the reason for it.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.Events
{
    public class WebRtcSessionStateChangedEventDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public WebRtcSessionState State { get; set; }

        public WebRtcSessionStateReason StateReason { get; set; }
    }
}
