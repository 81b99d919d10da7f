/*
 * Holds limits for image attachments in chats: a maximum size and a quality value.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class Chats
	{
		public const int ATTACHMENTS_IMAGES_MAXSIZE = 1280;
		public const int ATTACHMENTS_IMAGES_QUALITY = 80;
	}
}
