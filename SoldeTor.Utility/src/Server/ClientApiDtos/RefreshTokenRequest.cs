/*
 * Carries the current token, its refresh token and the session GUID, all as unvalidated strings.
 */
namespace SoldeTor.Utility.Server.ClientApiDtos
{
    public class RefreshTokenRequest
    {
        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public string SessionGuid { get; set; }
    }
}
