/*
 * Reads and sets the parallel ringing option by passing each call straight through to the API
 * client.
 */
namespace CALBEREL.SoldeTor.Services.BusinessLogic
{
    using System;
    using System.Threading.Tasks;
    using global::SoldeTor.Utility.API;

    public class SettingsProcessService : ISettingsProcessService
    {
        public static readonly ISettingsProcessService Instance;

        private IServicesDependencyContainer _dependencies;

        /// <summary>
        /// Resolved from the container on every access, so each call uses whatever client the
        /// container returns at that moment.
        /// </summary>
        private IApiClient _apiClient => _dependencies.ApiClient;

        static SettingsProcessService()
        {
            Instance = new SettingsProcessService(new ServicesDependencyContainer());
        }

        /// <summary>
        /// There is no null check here, so a null container surfaces as an exception on the first
        /// API call.
        /// </summary>
        public SettingsProcessService(IServicesDependencyContainer dependencies)
        {
            _dependencies = dependencies;
        }

        public async Task<bool> GetParallelRinging()
        {
            var parallelRinging = await _apiClient.GetParallelRingingAsync();
            return parallelRinging;
        }

        public async Task SetParallelRinging(bool enabled)
        {
            await _apiClient.SetParallelRingingAsync(enabled);
        }
    }
}
