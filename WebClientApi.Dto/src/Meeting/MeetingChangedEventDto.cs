/*
 * Meeting event in the Meeting namespace naming the meeting by string id.
 */
namespace WebClientApi.Dto.Meeting
{
    public class MeetingChangedEventDto : MeetingEventDtoBase
    {
        public string MeetingId { get; set; }
    }
}
