/*
 * Reply carrying the created guest's user data and an audio PIN.
 */
using WebClientApi.Dto.User;

namespace WebClientApi.Dto.Meeting
{
    public class CreateGuestReplyDto
    {
        public UserResponseDto GuestData { get; set; }

        public string AudioPin { get; set; }
    }
}
