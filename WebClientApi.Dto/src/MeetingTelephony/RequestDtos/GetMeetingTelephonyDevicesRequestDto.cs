/*
 * Request for the meeting telephony devices available to one user.
 */
using System;

namespace WebClientApi.Dto.MeetingTelephony.RequestDtos
{
    public class GetMeetingTelephonyDevicesRequestDto
    {
        public Guid UserGuid { get; set; }
    }
}
