/*
 * Holds constants for a server feature check: an OS value, a Windows registry key path with a
 * value name, and a feature identifier.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class ServerFeatures
	{
		public const int OS_ANYSERVER = 29;
		public const string REGKEY_SERVERFEATURE = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Server\";
		public const string REGKEY_SERVERFEATURE_CLIENT_EXPERIENCE = "ClientExperienceEnabled";
		public const int WIN32_SERVERFEATURE_ID_MEDIA_FOUNDATION = 467;
	}
}
