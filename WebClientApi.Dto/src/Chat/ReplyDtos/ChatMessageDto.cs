/*
 * One chat message as returned to the client: id, time, text, and the sender's name and guid.
 */
using System;

namespace WebClientApi.Dto.Chat.ReplyDtos
{
    public class ChatMessageDto
    {
        public long MessageId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public string FromUserName { get; set; }
        public Guid FromUserGuid { get; set; }
    }
}
