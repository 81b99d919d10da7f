/*
 * Gives app and device version data, and parses a service version string for feature checks.
 * Setting ServiceVersion keeps the trimmed raw text. When that text starts with "sv-", the setter
 * also derives a shortened display version and a numeric build. CheckServiceVersion compares this
 * build with a ServiceVersions value and caches any build it computes. The Use methods route their
 * checks through the static Instance.
 */
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Settings;

using System.Collections.Generic;
using System.Linq;

using SoldeTor.Utility.Client;

namespace CALBEREL.SoldeTor.Environment
{
    public abstract class VersionInformation : IVersionInformation, IMobileDevice
    {
        #region Set/Get
        public abstract int Build { get; }

        public abstract string Device { get; }

        public static IVersionInformation Instance { get; set; }

        public string Info
        {
            get { return Device; }
        }// Info

        public string ServiceVersion
        {
            get { return _serviceVersion; }
            set
            {
                // Null is stored as an empty string.
                _serviceVersionRaw = (value ?? string.Empty).Trim();
                // Split('-')[1] takes the text after the first dash. For example, "sv-3.4.0" gives
                // display "3.4" and build 3004000. Without the prefix, the display value is the
                // raw text and the earlier build is kept.
                _serviceVersion = _serviceVersionRaw.StartsWith("sv-") ? GetVersion(_serviceVersionRaw.Split('-')[1]) : _serviceVersionRaw;
                _build = _serviceVersionRaw.StartsWith("sv-") ? GetBuild(_serviceVersionRaw.Split('-')[1]) : _build;
            }
        }// ServiceVersion

        public string ServiceVersionRaw
        {
            get { return _serviceVersionRaw; }
        }// ServiceVersionRaw

        public abstract string Version { get; }

        public abstract int VersionSdk { get; }

        public abstract int VersionSdkPie { get; }

        public abstract int VersionSdkTiramisu { get; }
        #endregion

        #region Variables
        private string _serviceVersionRaw;
        private string _serviceVersion;

        private int _build = -1;
        #endregion

        #region Creator
        protected VersionInformation()
        {
            // Runs the setter with null, so the raw value starts empty and _build keeps -1.
            ServiceVersion = null;
        }
        #endregion

        #region Methods
        public bool CheckServiceVersion(ServiceVersions serviceVersion)
        {
            // Only a positive cached build skips reparsing. A build of 0 from an unparsable string
            // is parsed again on each call.
            if (_build > 0) { return CheckBuild(serviceVersion); }

            string serviceVersionRaw = _serviceVersionRaw;

            if (string.IsNullOrEmpty(serviceVersionRaw))
            {
                // With no raw value held, the check falls back to the stored setting. Any
                // exception here is swallowed, and the check then returns false.
                try { serviceVersionRaw = Settings.Settings.ServiceVersionRaw; }
                catch { }
            }

            if (serviceVersionRaw?.StartsWith("sv-") == true)
            {
                // Caches the build taken from the setting but leaves _serviceVersionRaw and
                // _serviceVersion unchanged.
                _build = GetBuild(serviceVersionRaw.Split('-')[1]);
                return CheckBuild(serviceVersion);
            }

            return false;
        }

        private bool CheckBuild(ServiceVersions serviceVersion)
        {
            return _build >= (int)serviceVersion;
        }

        protected int GetBuild(string version)
        {
            if (string.IsNullOrEmpty(version)) return 0;

            string[] versionNumbers = version.Split('.');
            // Needs at least three dot-separated parts, and parts after the third are ignored.
            // Each part must fit a byte from 0 to 255, so "3.256.0" yields 0.
            if (versionNumbers.Length <= 2) return 0;

            if (byte.TryParse(versionNumbers[0], out byte major) &&
                byte.TryParse(versionNumbers[1], out byte minor) &&
                byte.TryParse(versionNumbers[2], out byte update))
            {
                // Each of minor and update gets three decimal digits, so 2.10.5 gives 2010005.
                return 1000000 * major + 1000 * minor + update;
            }

            return 0;
        }

        protected string GetVersion(string version)
        {
            if (string.IsNullOrEmpty(version)) return string.Empty;

            List<byte> versionParts = new List<byte>();

            int partCount = 3;
            string[] parts = version.Split('.');
            // Text without at least three byte-sized leading parts is returned unchanged.
            if (parts.Length <= 2 || !parts.Take(3).All(v => byte.TryParse(v, out _))) return version;
            byte[] versions = parts.Take(3).Select(v => byte.Parse(v)).ToArray();

            // Only the third part is tested. A zero update is dropped, so 3.4.0 gives "3.4", but
            // the minor part is kept, so 3.0.0 gives "3.0".
            for (int i = 2; i > 1; i--)
            {
                if (versions[i] > 0) break;
                partCount--;
            }

            for (int j = 0; j < partCount; j++)
            {
                versionParts.Add(versions[j]);
            }

            return string.Join(".", versionParts);
        }
        #endregion

        #region Methodes

        public bool UseNormalPushesForCallAnnouncement()
        {
            // If the service supports GetState, the V8 threshold decides; otherwise the V7
            // threshold does. These calls go through Instance, so it must be set first.
            if (Instance.CheckServiceVersion(ServiceVersions.GetState))
                return Instance.CheckServiceVersion(ServiceVersions.CallAnnouncmentWithNormalPushV8);
            else
                return Instance.CheckServiceVersion(ServiceVersions.CallAnnouncmentWithNormalPushV7);
        }

        public bool UseCallAnnouncement()
        {
            return Instance.CheckServiceVersion(ServiceVersions.CallAnnouncement);
        }

        public bool UseSoftphone()
        {
            return Instance.CheckServiceVersion(ServiceVersions.WebClient);
        }
        #endregion
    }
}
