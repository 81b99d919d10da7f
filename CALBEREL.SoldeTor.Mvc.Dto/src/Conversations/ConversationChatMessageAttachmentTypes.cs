/*
 * Image, ImageJpeg and File all equal 2 and cannot be told apart. Location is 3 and Unknown is 4.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public enum ConversationChatMessageAttachmentTypes
    {
        Audio,

        Contact,

        Image,

        ImageJpeg = Image,

        Location,

        Unknown,

        File = Image
    }
}
