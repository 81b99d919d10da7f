/*
 * One meeting telephony device: its composite id, device type, and the name and number to display.
 */
using WebClientApi.Dto.Telephony;

namespace WebClientApi.Dto.MeetingTelephony.ReplyDtos
{
    public class MeetingTelephonyDeviceDto
    {
        public MeetingTelephonyDeviceIdDto DeviceId { get; set; }

        public TelephonyDeviceType DeviceType { get; set; }

        public string DisplayName { get; set; }

        public string DisplayNumber { get; set; }
    }
}
