/*
 * Meeting event identifying the closed meeting by its Guid.
 */
using System;

namespace WebClientApi.Dto.Meeting.Events
{
    public class MeetingClosedEventDto : MeetingEventDtoBase
    {
        public Guid MeetingGuid { get; set; }
    }
}
