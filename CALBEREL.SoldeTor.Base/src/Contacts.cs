/*
 * Holds contact settings: cache times for contacts and their pictures, a picture size and a search
 * result limit.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class Contacts
	{
		public const int CACHE_TIME = 300;
		public const int CACHE_TIME_PICTURES = 28800;
		public static readonly int PICTURE_SIZE = 120;
		public static readonly int SEARCH_SIZELIMIT = 50;
	}
}
