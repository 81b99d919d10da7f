/*
 * Reply listing a user's meeting telephony devices along with the id of the active one.
 */
using System.Collections.Generic;

namespace WebClientApi.Dto.MeetingTelephony.ReplyDtos
{
    public class GetMeetingTelephonyDevicesReplyDto
    {
        public List<MeetingTelephonyDeviceDto> Devices { get; set; }
        
        public MeetingTelephonyDeviceIdDto ActiveDeviceId { get; set; }
    }
}
