/*
 * Mutable data holder pairing a version-info result with the server version string and supported
 * API version strings.
 */
namespace SoldeTor.Utility.Server.ClientApiDtos {
    public class VersionDto {
        public GetVersionInfoResult Result {
            get;
            set;
        }
        public string CurrentGarveNixServerVersion {
            get;
            set;
        }
        public string[] SupportedApiVersions {
            get;
            set;
        }

        /// <summary>
        /// Sets nothing, so the string and array properties start out null.
        /// </summary>
        public VersionDto() {
        }
    }
}
