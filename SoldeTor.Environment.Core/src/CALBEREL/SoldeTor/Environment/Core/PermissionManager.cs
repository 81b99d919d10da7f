/*
 * Abstract base that each platform subclass completes for permission requests, status checks,
 * result delivery, the settings page and a custom confirmation; shared code calls it through the
 * static Instance, which holds null until something assigns it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CALBEREL.SoldeTor.Environment.Core
{
    /// <summary>
    /// Platform base class for permissions; the platform sets the shared instance through Instance.
    /// </summary>
    public abstract class PermissionManager : IPermissionManager
    {
        public static IPermissionManager Instance { get; set; }

        public abstract Task<bool> RequestPermissionAsync(GarveNixPermission permission, bool force = false, string uniqueRequestCode = "");
        public abstract Task<PermissionStatus> CheckPermissionAsync(GarveNixPermission permission);
        public abstract void OnRequestPermissionResult(GarveNixPermission permission, PermissionStatus result);
        public abstract Task ShowSettingsPageAsync(GarveNixPermission permission);
        public abstract Task<bool> ShowCustomConfirmation(GarveNixPermission permission, bool forSetting);
    }
}
