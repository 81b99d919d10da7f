/*
 * Chooses the MR.Gestures license key from the running app's package name, read through
 * Xamarin.Essentials AppInfo. The preview package gets the preview key, and every other package
 * name falls back to the main key.
 */
using System;
namespace CALBEREL.SoldeTor.Settings
{
    public static class License
    {
        private const string PREVIEW_APP_PACKAGE_NAME = "com.calberel.mxphoneconnect.preview";
        private const string MAIN_APP_PACKAGE_NAME = "com.calberel.mxphoneconnect";

        public static readonly string MRGESTURES_LICENSEKEY_PREVIEW = "YOUR-MRGESTURES-PREVIEW-LICENSE-KEY";
        public static readonly string MRGESTURES_LICENSEKEY = "YOUR-MRGESTURES-LICENSE-KEY";

        public static string GetMR_GesturesLicenseKey()
        {
            Console.WriteLine(Xamarin.Essentials.AppInfo.PackageName);
            // The comparison ignores case, so a package name that differs only in letter case
            // still counts as the preview build.
            if (Xamarin.Essentials.AppInfo.PackageName.Equals(PREVIEW_APP_PACKAGE_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return MRGESTURES_LICENSEKEY_PREVIEW;
            }
            return MRGESTURES_LICENSEKEY;
        }
    }
}
