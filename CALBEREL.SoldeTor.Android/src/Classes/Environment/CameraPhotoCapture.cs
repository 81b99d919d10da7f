/*
 * Takes a photo through the device's camera app. After a camera permission check it creates a
 * uniquely named .jpg in the app cache and hands the camera a FileProvider URI to write into. It
 * then waits for the activity result through the current activity's IActivityResultProvider and
 * returns the file path. When the current activity cannot deliver results, null is returned
 * instead.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Provider;

using FileProvider = AndroidX.Core.Content.FileProvider;

using Xamarin.Essentials;
using CALBEREL.SoldeTor.Environment.Core;

namespace CALBEREL.SoldeTor.Android.Classes.Environment
{
    public class CameraPhotoCapture : SoldeTor.Environment.CameraPhotoCapture
    {
        private const int requestCodeMediaCapture  = 11003;

        public override async Task<Xamarin.Essentials.FileResult> CapturePhotoAsync()
        {
            if (!(await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Camera, false, "")))
            {
                throw new Xamarin.Essentials.PermissionException("No Camera permission");
            }

            if (Platform.CurrentActivity is IActivityResultProvider<int> resultProvider)
            {
                var intent = new Intent(MediaStore.ActionImageCapture);

                const string imageType = ".jpg";

                // we need to get camera first to move on
                var packageManager = Platform.AppContext.PackageManager;
                // ResolveActivity returns null when no installed app handles the image-capture
                // action, so the capture is reported as unsupported rather than started.
                if (packageManager == null || intent.ResolveActivity(packageManager) == null)
                    throw new Xamarin.Essentials.FeatureNotSupportedException("No camera on the device");

                var tmpImageName = Guid.NewGuid().ToString("N") + imageType;

                var tmpFile = new Java.IO.File(Platform.AppContext.CacheDir, tmpImageName);
                // DeleteOnExit removes the file only when the Java VM ends, so photos stay in the
                // cache while the app runs.
                tmpFile.DeleteOnExit();

                // The camera app writes from another process, so it gets a content URI under the
                // package's fileProvider authority, plus read and write grants, instead of a raw
                // path.
                var photoUri = FileProvider.GetUriForFile(Platform.AppContext, Platform.AppContext.PackageName + ".fileProvider", tmpFile);

                intent.PutExtra(MediaStore.ExtraOutput, photoUri);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.AddFlags(ActivityFlags.GrantWriteUriPermission);

                // The returned Intent is not read; the result is the temp file path in every case
                // that reaches here.
                await resultProvider.StartActivityAndGetResultAsync(CameraPhotoCapture.requestCodeMediaCapture, intent);

                return new Xamarin.Essentials.FileResult(tmpFile.AbsolutePath);
            }

            return null;
        }
    }
}
