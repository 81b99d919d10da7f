/*
 * Meeting reply DTO with organizer information for guests; it declares no members.
 */
namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class OrganizerInfoForGuestDto
    {
    }
}
