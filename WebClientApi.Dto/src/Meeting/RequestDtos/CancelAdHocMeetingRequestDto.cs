/*
 * Request by a moderator to cancel the given ad hoc meeting.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class CancelAdHocMeetingRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }
    }
}
