/*
 * Meeting event naming, by Guid, the meeting whose moderator changed.
 */
using System;

namespace WebClientApi.Dto.Meeting.Events
{
    public class ModeratorChangedEventDto : MeetingEventDtoBase
    {
        public Guid MeetingGuid { get; set; }
    }
}
