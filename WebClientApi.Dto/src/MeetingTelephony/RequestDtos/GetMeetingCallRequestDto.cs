/*
 * Request for a user to read one meeting call by its Guid.
 */
using System;

namespace WebClientApi.Dto.MeetingTelephony.RequestDtos
{
    public class GetMeetingCallRequestDto
    {        
        public Guid UserGuid { get; set; }
        
        public Guid CallGuid { get; set; }
    }
}
