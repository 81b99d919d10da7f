/*
 * Request to authenticate with a username and password.
 */
namespace WebClientApi.Dto.User
{
    public class AuthenticateRequestDto
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
