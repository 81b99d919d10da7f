/*
 * Contract for a user session: fetches access tokens for a device, initialises and clears the
 * session, changes credentials, and exposes session and user identity.
 */
using System;
using System.Threading.Tasks;

namespace SoldeTor.Utility.Server
{
    public interface IUserService
    {
        Task<string> GetAccessToken(bool forceToRenew, string deviceId);
        Task<bool> InitAsync(bool forceToRenewToken, string deviceId);

        void CleanUp();

        void ChangeUserCredential(string userName, string password);

        Guid SessionId { get; }
        Guid UserId { get; }
        String UserName { get; }
    }
}
