using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CALBEREL.SoldeTor.Environment.Core
{
    /// <summary>
    /// Platform permission handling through the app's own GarveNixPermission values rather than OS
    /// identifiers.
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Request Permission
        /// </summary>
        /// <returns>Whether permission was granted</returns>
        Task<bool> RequestPermissionAsync(GarveNixPermission permission, bool force = false, string uniqueRequestCode = "");

        /// <summary>
        /// Check the status of a permission.
        /// This request will never prompt the user.
        /// </summary>
        /// <returns>An awaitable task with returning the status.</returns>
        Task<PermissionStatus> CheckPermissionAsync(GarveNixPermission permission);

        /// <summary>
        /// Notify that an operating systems permission request returned
        /// </summary>
        void OnRequestPermissionResult(GarveNixPermission permission, PermissionStatus result);

        /// <summary>
        /// Opens the settings UI for the current application, in case of specific permission
        /// </summary>
        Task ShowSettingsPageAsync(GarveNixPermission permission);

        /// <summary>
        /// Display a custom confirmation dialog allowing the user to start setting as a new intent or allow the user to decline it
        /// </summary>
        Task<bool> ShowCustomConfirmation(GarveNixPermission permission, bool forSetting);
    }

    /// <summary>
    /// Unknown comes first and so is the default value 0.
    /// </summary>
    public enum GarveNixPermission
    {
        Unknown,

        Microphone,
        Phone,
        Overlay,
        Bluetooth,

        // Android 13+
        Notifications,

        // User has to allow all files on the device.
        StorageWrite,

        // From Android R it is for photo picker
        ReadPhotos,

        // For taking a photo
        Camera,

        // Required for android background if user, user goes to Settings>Apps & notifications>Special app access>Battery optimization and turn off battery optimization restrictions.
        IgnoreBackgroundDataRestrictions,

        ReadContacts,

        // Phone state and call log for the caller identification shown while the phone rings.
        CallAnnouncement,

        // Older name of the same value.
        Storage = StorageWrite,
        Headset = Bluetooth
    }
}
