/*
 * Permission checks are answered at once, while each request becomes a task that waits for the
 * matching Android callback. Runtime permissions share one pending completion source per
 * permission, completed by OnRequestPermissionResult. Settings pages share a single pending
 * source, completed by OnActivityResult. Requests check first, so an already granted permission
 * returns true without asking, and every positive answer is confirmed by a fresh check. All
 * completion sources run their continuations asynchronously, so awaiting callers do not resume
 * inside the Android callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using Xamarin.Essentials;
using CustomConfirmationDialog = SoldeTor.Environment.Android.CustomConfirmationDialog;
using AndroidSettings = global::Android.Provider.Settings;

namespace CALBEREL.SoldeTor.Environment.Android
{
    /// <summary>
    /// Android permissions behind the app's GarveNixPermission values: runtime permissions are asked
    /// from the current activity and answered through OnRequestPermissionResult; drawing over other
    /// apps (also what call announcement needs: the caller is shown over the phone's call screen)
    /// and ignoring battery optimisation are special settings opened with request code 1000,
    /// answered through OnActivityResult.
    /// </summary>
    public class PermissionManager : Core.PermissionManager
    {
        const int SettingsRequestCode = 1000;
        const int PermissionsRequestCode = 1001;

        /// <summary>
        /// Each GarveNix value maps to the Android permission names that must all be granted.
        /// Overlay, CallAnnouncement and IgnoreBackgroundDataRestrictions are absent because they
        /// are handled as settings pages.
        /// </summary>
        static readonly Dictionary<GarveNixPermission, string[]> permissions = new Dictionary<GarveNixPermission, string[]>
        {
            [GarveNixPermission.Microphone] = new[] { global::Android.Manifest.Permission.RecordAudio },
            [GarveNixPermission.Phone] = new[] { global::Android.Manifest.Permission.ReadPhoneState },
            [GarveNixPermission.Bluetooth] = new[] { global::Android.Manifest.Permission.BluetoothConnect },
            [GarveNixPermission.Notifications] = new[] { global::Android.Manifest.Permission.PostNotifications },
            [GarveNixPermission.StorageWrite] = new[] { global::Android.Manifest.Permission.WriteExternalStorage },
            [GarveNixPermission.ReadPhotos] = new[] { global::Android.Manifest.Permission.ReadExternalStorage },
            [GarveNixPermission.Camera] = new[] { global::Android.Manifest.Permission.Camera },
            [GarveNixPermission.ReadContacts] = new[] { global::Android.Manifest.Permission.ReadContacts },
        };

        readonly ILogWithLevel _log;
        readonly Context _context;
        /// <summary>
        /// Keyed by permission and guarded by a lock on the dictionary itself.
        /// </summary>
        readonly Dictionary<GarveNixPermission, TaskCompletionSource<PermissionStatus>> _pendingRequests = new Dictionary<GarveNixPermission, TaskCompletionSource<PermissionStatus>>();
        TaskCompletionSource<bool> _pendingSettings;
        Activity _activity;

        public PermissionManager(ILogWithLevel log, Context context)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Prefers the activity set through SetActivity while it is not destroyed, then the current
        /// activity, then the constructor's context if that is an activity. It is null when none of
        /// these applies.
        /// </summary>
        Activity Activity => _activity != null && !_activity.IsDestroyed ? _activity : Platform.CurrentActivity ?? _context as Activity;

        /// <summary>The activity that asks (the call screen sets itself; else the current activity).</summary>
        public void SetActivity(Activity activity) => _activity = activity;

        public static GarveNixPermission MapToGarveNixPermission(string permission) =>
            permissions.FirstOrDefault(p => p.Value.Contains(permission)).Key;

        public static PermissionStatus MapToEssentialPermissionStatus(Permission permission) =>
            permission == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;

        public override Task<PermissionStatus> CheckPermissionAsync(GarveNixPermission permission)
        {
            switch (permission)
            {
                case GarveNixPermission.Overlay:
                case GarveNixPermission.CallAnnouncement:
                    // Both values rest on the same draw-over-other-apps setting.
                    return Task.FromResult(AndroidSettings.CanDrawOverlays(_context) ? PermissionStatus.Granted : PermissionStatus.Denied);
                case GarveNixPermission.IgnoreBackgroundDataRestrictions:
                    // Granted only when the power service is available and reports this package as
                    // exempt from battery optimisation.
                    return Task.FromResult((_context.GetSystemService(Context.PowerService) as PowerManager)?.IsIgnoringBatteryOptimizations(_context.PackageName) == true ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
            // Every mapped name must be granted. A value with no mapping reports Unknown rather
            // than Denied.
            if (!permissions.TryGetValue(permission, out var names))
                return Task.FromResult(PermissionStatus.Unknown);
            return Task.FromResult(names.All(n => _context.CheckSelfPermission(n) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public override async Task<bool> RequestPermissionAsync(GarveNixPermission permission, bool force = false, string uniqueRequestCode = "")
        {
            if (await CheckPermissionAsync(permission) == PermissionStatus.Granted)
                return true;

            if (permission == GarveNixPermission.Overlay || permission == GarveNixPermission.CallAnnouncement || permission == GarveNixPermission.IgnoreBackgroundDataRestrictions)
            {
                await ShowSettingsPageAsync(permission);
                // The settings page completes only when OnActivityResult sees request code 1000,
                // and the answer is whatever the re-check then reads.
                return await CheckPermissionAsync(permission) == PermissionStatus.Granted;
            }

            var activity = Activity;
            if (!permissions.TryGetValue(permission, out var names) || activity == null)
                return false;

            TaskCompletionSource<PermissionStatus> pending;
            lock (_pendingRequests)
            {
                // A second request for the same permission while one is still open awaits the same
                // source, although the system dialog is asked for again.
                if (!_pendingRequests.TryGetValue(permission, out pending))
                    _pendingRequests[permission] = pending = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            _log.Info2($"Request {permission} ({string.Join(",", names)}) {uniqueRequestCode}");
            activity.RequestPermissions(names, PermissionsRequestCode);
            // Both the reported result and a fresh check must say granted. The await lasts until
            // OnRequestPermissionResult is called for this permission.
            return await pending.Task == PermissionStatus.Granted && await CheckPermissionAsync(permission) == PermissionStatus.Granted;
        }

        public override void OnRequestPermissionResult(GarveNixPermission permission, PermissionStatus result)
        {
            TaskCompletionSource<PermissionStatus> pending;
            lock (_pendingRequests)
            {
                // A result with no open request is dropped. The entry is removed under the lock
                // and completed outside it.
                if (!_pendingRequests.TryGetValue(permission, out pending))
                    return;
                _pendingRequests.Remove(permission);
            }
            _log.Info2($"{permission}: {result}");
            pending.TrySetResult(result);
        }

        public override Task ShowSettingsPageAsync(GarveNixPermission permission)
        {
            var activity = Activity;
            if (activity == null)
                return Task.CompletedTask;
            Intent intent;
            switch (permission)
            {
                case GarveNixPermission.Overlay:
                case GarveNixPermission.CallAnnouncement:
                    intent = new Intent(AndroidSettings.ActionManageOverlayPermission, global::Android.Net.Uri.Parse("package:" + _context.PackageName));
                    break;
                case GarveNixPermission.IgnoreBackgroundDataRestrictions:
                    intent = new Intent(AndroidSettings.ActionIgnoreBatteryOptimizationSettings);
                    break;
                default:
                    // Any other permission opens the app's details page.
                    intent = new Intent(AndroidSettings.ActionApplicationDetailsSettings, global::Android.Net.Uri.Parse("package:" + _context.PackageName));
                    break;
            }
            // Each call replaces the stored source, so OnActivityResult completes only the most
            // recent settings page.
            var pending = _pendingSettings = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            activity.StartActivityForResult(intent, SettingsRequestCode);
            return pending.Task;
        }

        /// <summary>The person came back from the settings page (request code 1000).</summary>
        public void OnActivityResult(int requestCode)
        {
            if (requestCode == SettingsRequestCode)
                _pendingSettings?.TrySetResult(true);
        }

        public override Task<bool> ShowCustomConfirmation(GarveNixPermission permission, bool forSetting)
        {
            // The dialog needs the support fragment manager, so without an AppCompat activity the
            // answer is false at once.
            if (!(Activity is AppCompatActivity activity))
                return Task.FromResult(false);
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The task completes with whatever value the dialog's callback passes.
            var dialog = new CustomConfirmationDialog(_log, permission, forSetting) { Callback = result => answer.TrySetResult(result) };
            dialog.Show(activity.SupportFragmentManager, nameof(CustomConfirmationDialog));
            return answer.Task;
        }
    }
}
