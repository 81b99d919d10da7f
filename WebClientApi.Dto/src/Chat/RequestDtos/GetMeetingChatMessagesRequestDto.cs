/*
 * Request for meeting chat messages, bounded by first and last message ids and a count.
 */
using System;

namespace WebClientApi.Dto.Chat.RequestDtos
{
    public class GetMeetingChatMessagesRequestDto
    {
        public Guid UserGuid { get; set; }
        public Guid MeetingGuid { get; set; }
        public string UserChatId { get; set; }
        /// <summary>
        /// These ids are int, while ChatMessageDto.MessageId is long.
        /// </summary>
        public int MessageIdFirst { get; set; }
        public int MessageIdLast { get; set; }
        public int MessageCount { get; set; }
    }
}
