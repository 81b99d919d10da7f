/*
 * Implements the platform Device abstraction for Android. Most permission properties map to one
 * manifest permission checked with CheckSelfPermission, while a few report fixed values.
 * RequestAccessWithResult turns Android's callback-based permission flow into a task. It registers
 * a PermissionRequest under a request code and asks the activity held as context for the
 * permissions. It then blocks a worker thread on the request's ManualResetEvent until
 * OnRequestAccessResult stores the statuses and signals it. Each CheckSelfPermission-based
 * property first makes sure the shared VersionInformation exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class Device : CALBEREL.SoldeTor.Environment.Device
    {
        private Context context;
        private PackageManager packageManager;
        private string packageName;
        /// <summary>
        /// Pending RequestAccessWithResult calls, keyed by the request code passed to Android; each
        /// entry is removed when its call finishes.
        /// </summary>
        private Dictionary<int, PermissionRequest> permissionRequests;

        /// <summary>
        /// RequestAccess shows a dialog only when context is an Activity; any other context can
        /// only check permissions.
        /// </summary>
        public Device(Context context, PackageManager packageManager, string packageName)
        {
            this.context = context;
            this.packageManager = packageManager;
            this.packageName = packageName;
            permissionRequests = new Dictionary<int, PermissionRequest>();
        }

        public override AuthorizationStatus BindTelecomConnectionService 
        {
            get
            {
                // Creates VersionInformation.Instance if needed before the check, as each
                // CheckSelfPermission-based property does.
                InitVersionInformation();
                // Any result other than Granted maps to Denied; no not-yet-asked status is
                // reported.
                if (context.CheckSelfPermission(Manifest.Permission.BindTelecomConnectionService) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus CallAnnouncement
        {
            get
            {
                // Blocks the caller until the task ends; the task comes from Task.FromResult and
                // is already complete, so the wait returns at once.
                var task = GetCallAnnouncementStatusAsync();
                Task.WaitAll(new Task[] { task });
                return task.Result;
            }
        }

        public override Task<AuthorizationStatus> GetCallAnnouncementStatusAsync()
        {
            return Task.FromResult(CanDrawOverlays());
        }

        /// <summary>
        /// Overlay drawing is a special setting rather than a runtime permission, so it is read
        /// from Settings.CanDrawOverlays instead of CheckSelfPermission.
        /// </summary>
        public AuthorizationStatus CanDrawOverlays()
        {
            InitVersionInformation();
            if (!global::Android.Provider.Settings.CanDrawOverlays(context))
            {
                return AuthorizationStatus.Denied;
            }
            return AuthorizationStatus.Authorized;
        }

        public override AuthorizationStatus Camera 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.Camera) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override bool CameraAvailable 
        {
            get
            {
                // Reports whether the hardware has a camera, independent of the Camera permission.
                return packageManager.HasSystemFeature(PackageManager.FeatureCamera);
            }
        }
        public override AuthorizationStatus Flashlight 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.Flashlight) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus ReadCallLog 
        {
            get
            {
                // Always reports Authorized without asking the system.
                return AuthorizationStatus.Authorized;
            }
        }
        public override AuthorizationStatus ReadContacts 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.ReadContacts) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus ReadPhoneState 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.ReadPhoneState) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus RecordAudio 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.RecordAudio) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus WriteContacts 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.WriteContacts) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }
        public override AuthorizationStatus WriteExternalStorage 
        {
            get
            {
                InitVersionInformation();
                if (context.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                {
                    return AuthorizationStatus.Authorized;
                }
                return AuthorizationStatus.Denied;
            }
        }

        public override void InitVersionInformation()
        {
            // Only the first call creates the shared instance; later calls keep whatever instance
            // is set, including one created elsewhere.
            if (CALBEREL.SoldeTor.Environment.VersionInformation.Instance == null)
            {
                CALBEREL.SoldeTor.Environment.VersionInformation.Instance = new CALBEREL.SoldeTor.Android.Environment.VersionInformation(this.packageManager, this.packageName);
            }
        }

        public override void OnRequestAccessResult(IEnumerable<AuthorizationTypes> authorizationTypes, IEnumerable<AuthorizationStatus> authorizationStatus, int requestCode = 0)
        {
            // Codes not registered by RequestAccessWithResult, such as the default 0 from plain
            // RequestAccess calls, are only forwarded to the base.
            if (permissionRequests.ContainsKey(requestCode))
            {
                permissionRequests[requestCode].AuthorizationTypes = authorizationTypes;
                permissionRequests[requestCode].AuthorizationStatus = authorizationStatus;
                // Results are stored before Set, so the waiting thread finds them when it wakes.
                permissionRequests[requestCode].ManualResetEvent.Set();
            }
            // The base is notified in every case, including registered requests.
            base.OnRequestAccessResult(authorizationTypes, authorizationStatus, requestCode);
        }
        /// <summary>
        /// Turns each authorization type into one or more manifest permissions and asks for all of
        /// them in a single request. Example: BindTelecomConnectionService plus Camera requests
        /// five permissions, the four telecom-related ones followed by Camera. Unmapped types are
        /// skipped and duplicates are not removed.
        /// </summary>
        public override void RequestAccess(IEnumerable<AuthorizationTypes> authorizationTypes, int requestCode = 0)
        {
            var permissions = new List<string>();
            foreach (var authorizationType in authorizationTypes)
            {
                switch (authorizationType)
                {
                    case AuthorizationTypes.BindTelecomConnectionService:
                        permissions.Add(Manifest.Permission.BindTelecomConnectionService);
                        permissions.Add(Manifest.Permission.ManageOwnCalls);
                        permissions.Add(Manifest.Permission.ReadCallLog);
                        permissions.Add(Manifest.Permission.ReadPhoneState);
                        break;
                    case AuthorizationTypes.Camera:
                        permissions.Add(Manifest.Permission.Camera);
                        break;
                    case AuthorizationTypes.Flashlight:
                        permissions.Add(Manifest.Permission.Flashlight);
                        break;
                    case AuthorizationTypes.ReadCallLog:
                        permissions.Add(Manifest.Permission.ReadCallLog);
                        break;
                    case AuthorizationTypes.ReadContacts:
                        permissions.Add(Manifest.Permission.ReadContacts);
                        break;
                    case AuthorizationTypes.ReadPhoneState:
                        permissions.Add(Manifest.Permission.ReadPhoneState);
                        break;
                    case AuthorizationTypes.RecordAudio:
                        permissions.Add(Manifest.Permission.RecordAudio);
                        break;
                    case AuthorizationTypes.WriteContacts:
                        permissions.Add(Manifest.Permission.WriteContacts);
                        break;
                    case AuthorizationTypes.SwitchChannel:
                        permissions.Add(Manifest.Permission.ReorderTasks);
                        break;
                    case AuthorizationTypes.WriteExternalStorage:
                        permissions.Add(Manifest.Permission.WriteExternalStorage);
                        break;
                    default:
                        break;
                }
            }
            // If context is not an Activity, nothing is requested.
            if (this.context is Activity)
            {
                ((Activity)this.context).RequestPermissions(permissions.ToArray(), requestCode);
            }
        }

        public override Task<AuthorizationStatus[]> RequestAccessWithResult(IEnumerable<AuthorizationTypes> authorizationTypes)
        {
            // Runs on a thread-pool thread because WaitOne blocks until OnRequestAccessResult
            // signals.
            return Task.Run(() =>
            {
                AuthorizationStatus[] authorized = null;
                ManualResetEvent manualResetEvent = null;
                int key = 0;
                try
                {
                    manualResetEvent = new ManualResetEvent(false);
                    // The request code comes from the event object's hash code made non-negative;
                    // a hash of int.MinValue makes Math.Abs throw, and the catch turns that into a
                    // null result.
                    key = manualResetEvent.GetHashCode();
                    key = Math.Abs(key);
                    // The entry is registered before RequestAccess so that a fast callback finds
                    // it; a duplicate key makes Add throw, and the call returns null.
                    permissionRequests.Add(key, new PermissionRequest() { AuthorizationStatus = null, AuthorizationTypes = authorizationTypes, ManualResetEvent = manualResetEvent });
                    RequestAccess(authorizationTypes, key);
                    manualResetEvent.WaitOne();
                    // Any exception, such as missing statuses, lands in the empty catch, and the
                    // task then returns null.
                    authorized = permissionRequests[key].AuthorizationStatus.ToArray();
                }
                catch
                {

                }
                finally
                {
                    try
                    {
                        // The entry is removed whether or not the request succeeded, so finished
                        // requests do not stay in the dictionary.
                        permissionRequests.Remove(key);
                        if (manualResetEvent != null)
                        {
                            manualResetEvent.Dispose();
                        }
                    }
                    catch { }
                }
                return authorized;
            });
        }

        public override bool CheckSystemVersion(int major, int minor)
        {
            // Reports every system version as supported, whatever the arguments.
            return true;
        }
    }

    /// <summary>
    /// Holds one pending request: its types, the statuses filled in by OnRequestAccessResult and
    /// the event the waiting thread blocks on.
    /// </summary>
    public class PermissionRequest
    {
        public IEnumerable<AuthorizationTypes> AuthorizationTypes
        {
            get; set;
        }
        public IEnumerable<AuthorizationStatus> AuthorizationStatus
        {
            get; set;
        }
        public ManualResetEvent ManualResetEvent
        {
            get; set;
        }
    }
}
