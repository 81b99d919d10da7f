/*
 * Reply to opening a meeting chat: a chat id and the last message id.
 */
namespace WebClientApi.Dto.Chat.ReplyDtos
{
    public class OpenMeetingChatReplyDto
    {
        public string UserChatId { get; set; }
        public long MessageIdLast { get; set; }
    }
}
