/*
 * Holds cache times for journal items and for their data.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class JournalItems
	{
		public const int CACHE_TIME = 300;
		public const int CACHE_TIME_DATA = 2592000;
	}
}
