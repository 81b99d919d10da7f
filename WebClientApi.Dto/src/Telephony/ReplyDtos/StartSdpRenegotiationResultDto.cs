/*
 * Result of starting SDP renegotiation, returning the resulting SDP data.
 */
namespace WebClientApi.Dto.Telephony.ReplyDtos
{
    public class StartSdpRenegotiationResultDto
    {
        public string SdpDataXcc { get; set; }
    }
}
