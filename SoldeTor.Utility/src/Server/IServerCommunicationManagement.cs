/*
 * Declares the owner of the server connection pieces, exposing the IApiClient, IEventHub, session,
 * user and device ids and the selected NamedServer. GetAccessToken can force token renewal, and
 * TryToStarting can force a restart.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Hub;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Utility.Server
{
    public interface IServerCommunicationManagement
    {
        event Action ApiInitialized;
        event Action ApiIsConnected;

        Task<string> GetAccessToken(bool forceToRenew);

        void SetWebServiceUrl(string webServiceUrl);

        Task TryToStarting(bool forceToReStart);

        IApiClient ApiClient { get; }
        IEventHub EventHub { get; }
        Guid SessionId { get; }
        Guid UserId { get; }
        Guid DeviceGuid { get; }
        NamedServer Server { get; }

        void CleanUp();
        void InvokeApiIsConnected();
    }
}
