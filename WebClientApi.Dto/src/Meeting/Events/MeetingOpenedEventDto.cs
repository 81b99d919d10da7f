/*
 * Meeting event whose meeting identifier is held as a string.
 */
namespace WebClientApi.Dto.Meeting.Events
{
    public class MeetingOpenedEventDto : MeetingEventDtoBase
    {
        public string MeetingGuid { get; set; }
    }
}
