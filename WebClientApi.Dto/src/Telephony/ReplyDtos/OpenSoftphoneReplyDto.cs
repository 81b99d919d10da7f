/*
 * Reply stating the softphone's state after an open request.
 */
namespace WebClientApi.Dto.Telephony.ReplyDtos
{
    public class OpenSoftphoneReplyDto
    {
        public SoftphoneState SoftphoneState { get; set; }
    }
}
