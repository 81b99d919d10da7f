/*
 * Request by a moderator to add a contact as attendee to the meeting given by Guid.
 */
using System;

using WebClientApi.Dto.Meeting.ReplyDtos;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class AddContactAsAttendeeRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public ContactAsAttendeeDto ContactAsAttendee { get; set; }
    }
}
