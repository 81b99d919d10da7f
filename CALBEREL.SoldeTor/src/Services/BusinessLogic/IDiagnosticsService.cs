/*
 * Diagnostic checks: API connectivity returned as a tuple with any exception, device
 * authentication from credentials, and the API URL.
 */
using System;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    public interface IDiagnosticsService
    {
        Task<(bool connected, Exception exception)> IsApiConnected();
        Task<bool> CanDeviceBeAuthenticated(string username, string password, string clientGuid);
        string GetApiUrl();
    }
}
