/*
 * Request by a moderator to set one meeting attendee's mute state, each party given by Guid.
 */
using System;

using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class SetAttendeeMuteStateRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid AttendeeGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public MuteState MuteState { get; set; }
    }
}
