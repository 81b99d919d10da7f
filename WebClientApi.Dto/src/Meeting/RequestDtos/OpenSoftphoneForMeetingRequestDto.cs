/*
 * Request to open a softphone for a user session tied to a meeting.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class OpenSoftphoneForMeetingRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public Guid MeetingGuid { get; set; }
    }
}
