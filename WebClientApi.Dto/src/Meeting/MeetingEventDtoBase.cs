/*
 * Base in the Meeting namespace; MeetingDto and this namespace's MeetingChangedEventDto inherit
 * its user Guid.
 */
using System;

namespace WebClientApi.Dto.Meeting
{
    public class MeetingEventDtoBase
    {
        public Guid UserGuid { get; set; }
    }
}
