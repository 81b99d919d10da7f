/*
 * Identifies a device by virtual line id plus an integer type.
 */
namespace WebClientApi.Dto.MeetingTelephony.ReplyDtos
{
    public class MeetingTelephonyDeviceIdDto
    {
        public string VirtualLineId { get; set; }
        
        public int Type { get; set; }
    }
}   
