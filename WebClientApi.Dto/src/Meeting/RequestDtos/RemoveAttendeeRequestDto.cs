/*
 * Request by a moderator to remove one attendee from a meeting, all identified by Guid.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class RemoveAttendeeRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public Guid AttendeeGuid { get; set; }
    }
}
