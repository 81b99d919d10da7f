/*
 * Reply to creating an ad hoc meeting: its Guid, string id and URL.
 */
using System;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class CreateAdHocMeetingReplyDto
    {
        public Guid MeetingGuid { get; set; }

        public string MeetingId { get; set; }

        public string MeetingUrl { get; set; }
    }
}
