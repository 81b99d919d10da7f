/*
 * Implicit values run from 0 to 9 in order, so Unknown is 7, Sms is 8 and ChatAttachment is 9.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public enum ConversationMessageTypes
    {
        Call,
        
        ChatAudio,
        ChatImage,
        ChatLocation,
        ChatText,

        Fax,

        Voicemail,

        Unknown,
        Sms,
        ChatAttachment
    }
}
