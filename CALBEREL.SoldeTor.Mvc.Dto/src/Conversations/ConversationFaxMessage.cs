/*
 * Builds a journal message whose Type is always Fax, while the caller chooses the direction. Data
 * and UMInfos start null and have public setters, so consumers must handle a fax with neither
 * attached.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationFaxMessage : ConversationDurationJournalMessage
    {
        #region Constructors and Destructor

        public ConversationFaxMessage(string contactId, ConversationMessageDirections direction, DateTime timeStamp, TimeSpan duration, string callDate, string callTime, string callDescription, string additionalCallStateDescription, string durationLongDisplayString, string durationShortDisplayString, string partnerDisplayNameFirst, string partnerDisplayNameSecond, string timeStarted, string timeStartedSecond)
            : base(contactId, direction, ConversationMessageTypes.Fax, timeStamp, duration, callDate, callTime, callDescription, additionalCallStateDescription, durationLongDisplayString, durationShortDisplayString, partnerDisplayNameFirst, partnerDisplayNameSecond, timeStarted, timeStartedSecond)
        {
            Data = null;

            UMInfos = null;
        }

        #endregion

        #region Public Properties

        public byte[] Data { get; set; }

        public ConversationMessageUMInfos UMInfos { get; set; }

        #endregion
    }
}
