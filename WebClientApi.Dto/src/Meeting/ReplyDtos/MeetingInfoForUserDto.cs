/*
 * User view pairing the guest-level meeting summary with the attendee list.
 */
using System.Collections.Generic;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class MeetingInfoForUserDto
    {
        public MeetingInfoForGuestDto MeetingInfo { get; set; }
        
        public List<AttendeeInfoDto> Attendees { get; set; }
    }
}
