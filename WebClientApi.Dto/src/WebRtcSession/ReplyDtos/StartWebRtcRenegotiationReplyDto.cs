/*
 * Reply to starting WebRTC renegotiation, carrying SDP data back.
 */
namespace WebClientApi.Dto.WebRtcSession.ReplyDtos
{
    public class StartWebRtcRenegotiationReplyDto
    {
        public string SdpDataXcc { get; set; }
    }
}
