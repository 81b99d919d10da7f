/*
 * Request to open one meeting's chat for one user, both given by guid.
 */
using System;

namespace WebClientApi.Dto.Chat.RequestDtos
{
    public class OpenMeetingChatRequestDto
    {
        public Guid UserGuid { get; set; }
        public Guid MeetingGuid { get; set; }
    }
}
