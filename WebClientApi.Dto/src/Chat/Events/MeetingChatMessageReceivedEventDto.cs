/*
 * Event payload naming a meeting, the last message id, and a list of user guids.
 */
using System;
using System.Collections.Generic;

namespace WebClientApi.Dto.Chat.Events
{
    public class MeetingChatMessageReceivedEventDto
    {
        public Guid MeetingGuid { get; set; }
        public long MessageIdLast { get; set; }
        public List<System.Guid> UserGuids { get; set; }
    }
}
