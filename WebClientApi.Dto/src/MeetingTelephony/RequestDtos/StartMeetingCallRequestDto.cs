/*
 * Request for a user to start a call into a meeting through a chosen device, also carrying a
 * Windows client softphone Guid.
 */
using System;

using WebClientApi.Dto.MeetingTelephony.ReplyDtos;

namespace WebClientApi.Dto.MeetingTelephony.RequestDtos
{
    public class StartMeetingCallRequestDto
    {
        public Guid UserGuid { get; set; }
        
        public Guid MeetingGuid { get; set; }
        
        public MeetingTelephonyDeviceIdDto DeviceId { get; set; }

        public Guid WindowsClientSoftphoneGuid { get; set; }
    }
}
