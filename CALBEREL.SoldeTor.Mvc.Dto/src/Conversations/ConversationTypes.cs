namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    /// <summary>
    /// Values are explicit and not in declaration order. Chat is 1 although it is listed after Sms,
    /// which is 4.
    /// </summary>
    public enum ConversationTypes
    {
        /// <summary>
        /// Journal items
        /// </summary>

        Call = 0,

        Fax = 2,

        Voicemail = 3,

        Sms = 4,

        /// <summary>
        /// Messages
        /// </summary>

        Chat = 1,

        Unknown = 5,

        // Older name of the same value.
        Voice = Call
    }
}
