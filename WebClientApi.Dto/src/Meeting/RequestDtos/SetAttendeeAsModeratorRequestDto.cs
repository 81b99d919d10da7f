/*
 * Request by a moderator to make an attendee a moderator of a meeting.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class SetAttendeeAsModeratorRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public Guid AttendeeGuid { get; set; }
    }
}
