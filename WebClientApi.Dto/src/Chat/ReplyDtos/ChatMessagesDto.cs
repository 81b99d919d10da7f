/*
 * A page of chat messages, plus a flag saying whether more messages remain.
 */
using System.Collections.Generic;

namespace WebClientApi.Dto.Chat.ReplyDtos
{
    public class ChatMessagesDto
    {
        public bool HasMoreMessages { get; set; }
        public List<ChatMessageDto> Messages { get; set; }
    }
}
