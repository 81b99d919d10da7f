/*
 * Offers connectivity and authentication checks against the server API. It uses the API client
 * from its dependency container, and the shared server communication singleton for the URL.
 */
namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    using System.Threading.Tasks;
    using global::SoldeTor.Utility.API;
    using global::SoldeTor.Utility.Server;

    public class DiagnosticsService : IDiagnosticsService
    {
        public static readonly IDiagnosticsService Instance;
        private readonly IServicesDependencyContainer _dependencies;

        private IApiClient ApiClient => _dependencies.ApiClient;

        static DiagnosticsService()
        {
            Instance = new DiagnosticsService(new ServicesDependencyContainer());
        }

        public DiagnosticsService(IServicesDependencyContainer dependencies)
        {
            _dependencies = dependencies;
        }

        /// <summary>
        /// The tuple pairs the connection result with the exception details reported by the API
        /// client.
        /// </summary>
        public async Task<System.ValueTuple<bool, System.Exception>> IsApiConnected()
        {
            return await ApiClient.IsApiConnectedWithExceptionDetails();
        }

        /// <summary>
        /// Signs in with the given credentials and counts success as a non-null access token. A
        /// null sign-on result gives false.
        /// </summary>
        public async Task<bool> CanDeviceBeAuthenticated(string username, string password, string clientGuid)
        {
            var signOnResult = await ApiClient.ApiAuthenticate(username, password, clientGuid);

            return signOnResult?.AccessToken != null;
        }

        /// <summary>
        /// Reads the URL from ServerCommunicationManagement.Instance, not from the injected
        /// container.
        /// </summary>
        public string GetApiUrl()
        {
            return ServerCommunicationManagement.Instance.CheckClientApiUrl();
        }
    }
}
