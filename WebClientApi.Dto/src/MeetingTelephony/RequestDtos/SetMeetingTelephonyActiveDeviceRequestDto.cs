/*
 * Request to make the device given by its composite id the user's active meeting telephony device.
 */
using System;
using WebClientApi.Dto.MeetingTelephony.ReplyDtos;

namespace WebClientApi.Dto.MeetingTelephony.RequestDtos
{
    public class SetMeetingTelephonyActiveDeviceRequestDto
    {
        public Guid UserGuid { get; set; }
        
        public MeetingTelephonyDeviceIdDto DeviceId { get; set; }
    }
}
