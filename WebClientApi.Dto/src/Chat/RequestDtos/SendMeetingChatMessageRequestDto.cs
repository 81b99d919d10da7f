/*
 * Request to post one text message, plus the UserChatId that OpenMeetingChatReplyDto also carries.
 */
using System;

namespace WebClientApi.Dto.Chat.RequestDtos
{
    public class SendMeetingChatMessageRequestDto
    {
        public Guid UserGuid { get; set; }
        public Guid MeetingGuid { get; set; }
        public string UserChatId { get; set; }
        public string Message { get; set; }
    }
}
