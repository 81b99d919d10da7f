/*
 * Request for a user to disconnect the meeting call with the given Guid.
 */
using System;

namespace WebClientApi.Dto.MeetingTelephony.RequestDtos
{
    public class DisconnectMeetingCallRequestDto
    {        
        public Guid UserGuid { get; set; }
        
        public Guid CallGuid { get; set; }
    }
}
