/*
 * Extends the journal message with an array of nested Conversation entries and a count. Both are
 * taken unchanged from the constructor and are read-only afterwards.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationDurationSubEntriesJournalMessage : ConversationDurationJournalMessage
    {
        #region Constructors and Destructor

        public ConversationDurationSubEntriesJournalMessage(string contactId, ConversationMessageDirections direction, ConversationMessageTypes type, DateTime timeStamp, TimeSpan duration, string callDate, string callTime, string callDescription, string additionalCallStateDescription, string durationLongDisplayString, string durationShortDisplayString, string partnerDisplayNameFirst, string partnerDisplayNameSecond, string timeStarted, string timeStartedSecond, Conversation[] subEntries, int subEntriesCount)
            : base(contactId, direction, type, timeStamp, duration, callDate, callTime, callDescription, additionalCallStateDescription, durationLongDisplayString, durationShortDisplayString, partnerDisplayNameFirst, partnerDisplayNameSecond, timeStarted, timeStartedSecond)
        {
            SubEntries = subEntries;
            // The count is stored as passed, not computed from SubEntries.Length, so the two can
            // differ, and SubEntries itself may be null.
            SubEntriesCount = subEntriesCount;
        }

        #endregion

        #region Public Properties

        public Conversation[] SubEntries { get; private set; }
        public int SubEntriesCount { get; private set; }

        #endregion
    }
}
