/*
 * Meeting state returned to a client, inheriting a user Guid from the Meeting namespace base, with
 * identity, title, flags, times, attendees, dial-in numbers and join URL.
 */
using System;
using System.Collections.Generic;
using WebClientApi.Dto.Meeting.ReplyDtos;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class MeetingDto : MeetingEventDtoBase
    {
        public string MeetingId { get; set; }

        public Guid? MeetingGuid { get; set; }

        public Guid? OrganizerGuid { get; set; }

        public string Title { get; set; }

        public bool IsActive { get; set; }

        public bool IsAdHocMeeting { get; set; }

        /// <summary>
        /// These times are not nullable, so unset ones hold DateTime.MinValue.
        /// </summary>
        public DateTime TimeStarted { get; set; }

        public DateTime TimeFinished { get; set; }

        public AttendeeDto Attendee { get; set; }

        public List<AttendeeDto> Attendees { get; set; }

        public List<DialInNumber> DialInNumbers { get; set; }

        public string MeetingUrl { get; set; }
    }
}
