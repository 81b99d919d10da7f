/*
 * Reply returning the Guid of the newly started meeting call.
 */
using System;

namespace WebClientApi.Dto.MeetingTelephony.ReplyDtos
{
    public class StartMeetingCallReplyDto
    {
        public Guid CallGuid { get; set; }
    }
}
