/*
 * Request by a moderator to start an ad hoc meeting under a given Guid and title, inviting a list
 * of contacts.
 */
using System;
using System.Collections.Generic;

using WebClientApi.Dto.Meeting.ReplyDtos;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class StartAdHocMeetingRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public string Title { get; set; }

        public List<ContactAsAttendeeDto> ContactsAsAttendees { get; set; }
    }
}
