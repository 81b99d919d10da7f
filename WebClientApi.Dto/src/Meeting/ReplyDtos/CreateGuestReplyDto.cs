/*
 * Reply holding the new guest's user data together with an audio PIN.
 */
using WebClientApi.Dto.User;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class CreateGuestReplyDto
    {
        public UserResponseDto GuestData { get; set; }

        public string AudioPin { get; set; }
    }
}
