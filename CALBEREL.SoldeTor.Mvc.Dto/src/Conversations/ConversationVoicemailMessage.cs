/*
 * Builds a sub-entry journal message fixed as incoming Voicemail, so callers pass neither a
 * direction nor a type. Sub-entries and their count are passed through unchanged.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationVoicemailMessage : ConversationDurationSubEntriesJournalMessage
    {
        #region Constructors and Destructor

        public ConversationVoicemailMessage(string contactId, DateTime timeStamp, TimeSpan duration, string callDate, string callTime, string callDescription, string additionalCallStateDescription, string durationLongDisplayString, string durationShortDisplayString, string partnerDisplayNameFirst, string partnerDisplayNameSecond, string timeStarted, string timeStartedSecond, Conversation[] subEntries, int subEntriesCount)
            : base(contactId, ConversationMessageDirections.In, ConversationMessageTypes.Voicemail, timeStamp, duration, callDate, callTime, callDescription, additionalCallStateDescription, durationLongDisplayString, durationShortDisplayString, partnerDisplayNameFirst, partnerDisplayNameSecond, timeStarted, timeStartedSecond, subEntries, subEntriesCount)
        {
            // Data stays null until a caller assigns the bytes.
            Data = null;
        }

        #endregion

        #region Public Properties

        public byte[] Data { get; set; }

        #endregion
    }
}
