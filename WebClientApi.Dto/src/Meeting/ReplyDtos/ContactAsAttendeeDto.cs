/*
 * A contact to invite as an attendee, given as text, with a moderator flag.
 */
namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class ContactAsAttendeeDto
    {
        public string ContactData { get; set; }

        public bool IsModerator { get; set; }
    }
}
