/*
 * Request to authenticate with an authorization token string.
 */
namespace WebClientApi.Dto.User
{
    public class AuthenticateByAuthorizationTokenDto
    {
        public string Token { get; set; }
    }
}
