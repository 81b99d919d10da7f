/*
 * Supplies the services that contact sources and other service classes depend on, forwarding each
 * property to a static instance read anew on every access, so the container creates and holds
 * nothing itself.
 */
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Services.Data;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.Services;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Server;

namespace CALBEREL.SoldeTor.Services
{
    public class ServicesDependencyContainer : IServicesDependencyContainer
    {
        public IServerCommunicationManagement ServerCommunication => ServerCommunicationManagement.Instance;
        /// <summary>
        /// Goes through ServerCommunicationManagement.Instance on each access, so it follows
        /// whatever client that instance holds at the time.
        /// </summary>
        public IApiClient ApiClient => ServerCommunicationManagement.Instance.ApiClient;
        public ICallForwardingDataService CallForwardingDataService => Data.CallForwardingDataService.Instance;
        public IContactCache ContactCache => Data.ContactCache.Instance;
        public IAvatarProvider AvatarProvider => BusinessLogic.AvatarService.Instance;
        public ILogWithLevel Log => LogSoftphone.Instance;
    }
}
