/*
 * Holds one license key string as a static read-only field.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class License
	{
		public static readonly string MRGESTURES_LICENSEKEY = "YOUR-MRGESTURES-LICENSE-KEY";
	}
}
