/*
 * Request carrying an account name, password and client GUID, all as plain strings with no checks.
 */
namespace SoldeTor.Utility.Server.ClientApiDtos
{
    public class AuthenticateMobileClientRequest
    {
        public string AccountName { get; set; }
        public string Password { get; set; }
        public string ClientGuid { get; set; }
    }
}
