/*
 * Supplies app and device version details on Android. The app's version name is fetched from the
 * package manager and cached, and Build and Version are derived from it through base helpers. The
 * device description is assembled from Build fields on first read and cached. The SDK properties
 * return the running API level plus the fixed codes for Pie and Tiramisu, so callers can compare
 * them.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CALBEREL.SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class VersionInformation : CALBEREL.SoldeTor.Environment.VersionInformation
    {
        /// <summary>
        /// Empty until Device is first read; from then on it holds the built description.
        /// </summary>
        private string device;
        private readonly PackageManager packageManager;
        private readonly string packageName;
        private string version;

        public VersionInformation(PackageManager packageManager, string packageName)
        {
            this.device = string.Empty;
            this.packageManager = packageManager;
            this.packageName = packageName;
            this.version = string.Empty;
        }

        public override int Build
        {
            get
            {
                InitVersion();
                // GetBuild and GetVersion come from the base class and receive the cached version
                // name, which can still be null.
                return GetBuild(version);
            }
        }

        public override string Device
        {
            get
            {
                if (!string.IsNullOrEmpty(device))
                {
                    return device;
                }

                string manufacturer = global::Android.OS.Build.Manufacturer;
                string model = global::Android.OS.Build.Model;
                string user = global::Android.OS.Build.User;
                string brand = global::Android.OS.Build.Brand;
                string release = global::Android.OS.Build.VERSION.Release;
                int sdk = (int)global::Android.OS.Build.VERSION.SdkInt;

                // The text follows the pattern manufacturer, model, (user), brand, release, (sdk);
                // for example, release 13 on SDK 33 ends it with "13 (33)".
                device = $"{manufacturer} {model} ({user}) {brand} {release} ({sdk})";
                return device;
            }
        }

        public override string Version
        {
            get
            {
                InitVersion();
                return GetVersion(version);
            }
        }
        public override int VersionSdk
        {
            get
            {
                return (int)global::Android.OS.Build.VERSION.SdkInt;
            }
        }
        public override int VersionSdkPie
        {
            get
            {
                return (int)BuildVersionCodes.P;
            }
        }

        public override int VersionSdkTiramisu
        {
            get
            {
                return (int)BuildVersionCodes.Tiramisu;
            }
        }
        /// <summary>
        /// The name is cached only when non-empty, so a null or empty version name is fetched again
        /// on each call; for an unknown package name, GetPackageInfo throws.
        /// </summary>
        private void InitVersion()
        {
            if (string.IsNullOrEmpty(this.version))
            {
                this.version = packageManager.GetPackageInfo(packageName, 0)?.VersionName;
            }
        }
    }
}
