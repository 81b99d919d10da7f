/*
 * Reply to starting WebRTC negotiation, carrying SDP data back.
 */
namespace WebClientApi.Dto.WebRtcSession.ReplyDtos
{
    public class StartWebRtcNegotiationReplyDto
    {
        public string SdpDataXcc { get; set; }
    }
}
