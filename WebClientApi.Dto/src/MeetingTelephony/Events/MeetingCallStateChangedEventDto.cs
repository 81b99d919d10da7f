/*
 * Event telling a user that the meeting call with the given Guid entered a new call state.
 */
using System;

using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.MeetingTelephony.Events
{
    public class MeetingCallStateChangedEventDto
    {
        public Guid UserGuid { get; set; }

        public Guid CallGuid { get; set; }

        public CallState State { get; set; }
    }
}
