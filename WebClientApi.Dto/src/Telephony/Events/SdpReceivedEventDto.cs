/*
 * Call event delivering SDP data along with the base call fields.
 */
namespace WebClientApi.Dto.Telephony.Events
{
    public class SdpReceivedEventDto : TelephonyCallEventDtoBase
    {
        public override string EventName => TelephonyEventNames.SDP_RECEIVED;

        public string SdpDataXcc { get; set; }
    }
}
