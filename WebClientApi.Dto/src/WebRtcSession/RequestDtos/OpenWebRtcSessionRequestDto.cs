/*
 * Request for a user to open a WebRTC session for a meeting.
 */
using System;

namespace WebClientApi.Dto.WebRtcSession.RequestDtos
{
    public class OpenWebRtcSessionRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid MeetingGuid { get; set; }
    }
}
