/*
 * Request for a user's session to dial a number into a meeting, carrying a mute state.
 */
using System;

using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class DialMeetingRequestDto
    {
        public Guid UserGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public string Number { get; set; }

        public Guid MeetingGuid { get; set; }

        public MuteState MuteState { get; set; }
    }
}
