/*
 * User reply DTO of the web client API; it declares no members.
 */
namespace WebClientApi.Dto.User
{
    public class UserResponseDto
    {
    }
}
