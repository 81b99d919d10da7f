/*
 * Holds upper bounds for stored attachments and identification entries.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class DataBase
	{
		public const int MAXIMUM_NUMBER_OF_ATTACHMENTS = 50;
		public const int MAXIMUM_NUMBER_OF_IDENTIFICATIONENTRIES = 100;
	}
}
