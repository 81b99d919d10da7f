/*
 * Builds a journal message whose Type is always Sms and adds no members of its own. Callers still
 * supply a direction, a TimeSpan duration that the base stores unchanged, and the same ten display
 * strings as other journal messages.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationSmsMessage : ConversationDurationJournalMessage
    {
        #region Constructors and Destructor

        public ConversationSmsMessage(string contactId, ConversationMessageDirections direction, DateTime timeStamp, TimeSpan duration, string callDate, string callTime, string callDescription, string additionalCallStateDescription, string durationLongDisplayString, string durationShortDisplayString, string partnerDisplayNameFirst, string partnerDisplayNameSecond, string timeStarted, string timeStartedSecond)
            : base(contactId, direction, ConversationMessageTypes.Sms, timeStamp, duration, callDate, callTime, callDescription, additionalCallStateDescription, durationLongDisplayString, durationShortDisplayString, partnerDisplayNameFirst, partnerDisplayNameSecond, timeStarted, timeStartedSecond)
        {
        }

        #endregion
    }
}
