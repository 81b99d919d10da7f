/*
 * Adds ten display strings for a journal entry to the duration message, all fixed at construction.
 * The constructor passes its first five arguments to the base and assigns the rest through private
 * setters. Those setters trim each string and turn null into an empty string, so none of the ten
 * ever reads null. The fax, SMS and sub-entry journal messages derive from this class and reuse
 * its constructor with the same argument order.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationDurationJournalMessage : ConversationDurationMessageBase
    {
        #region Constructors and Destructor

        /// <summary>
        /// Ten string parameters follow one another. A positional call that swaps two of them, such
        /// as the long and short duration strings, still compiles but stores them in the wrong
        /// properties. Derived constructors must keep their argument order the same as this one.
        /// </summary>
        public ConversationDurationJournalMessage(string contactId, ConversationMessageDirections direction, ConversationMessageTypes type, DateTime timeStamp, TimeSpan duration, string callDate, string callTime, string callDescription, string additionalCallStateDescription, string durationLongDisplayString, string durationShortDisplayString, string partnerDisplayNameFirst, string partnerDisplayNameSecond, string timeStarted, string timeStartedSecond)
            : base(contactId, direction, type, timeStamp, duration)
        {
            AdditionalCallStateDescription = additionalCallStateDescription;

            CallDate = callDate;

            CallTime = callTime;

            CallDescription = callDescription;

            // Trimming applies to each of these: " 5 min " passed as the short duration reads back
            // as "5 min", and a null argument reads back as an empty string.
            DurationLongDisplayString = durationLongDisplayString;
            DurationShortDisplayString = durationShortDisplayString;

            PartnerDisplayNameFirst = partnerDisplayNameFirst;
            PartnerDisplayNameSecond = partnerDisplayNameSecond;

            TimeStarted = timeStarted;
            TimeStartedSecond = timeStartedSecond;
        }

        #endregion


        #region Public Properties

        public string AdditionalCallStateDescription
        {
            get { return additionalCallStateDescription; }
            // These setters are private, not protected, so neither outside code nor derived
            // classes can change the strings after construction.
            private set { additionalCallStateDescription = (value ?? String.Empty).Trim(); }
        }

        public string CallDate
        {
            get { return callDate; }
            private set { callDate = (value ?? String.Empty).Trim(); }
        }

        public string CallTime
        {
            get { return callTime; }
            private set { callTime = (value ?? String.Empty).Trim(); }
        }

        public string CallDescription
        {
            get { return callDescription; }
            private set { callDescription = (value ?? String.Empty).Trim(); }
        }

        public string DurationLongDisplayString
        {
            get { return durationLongDisplayString; }
            private set { durationLongDisplayString = (value ?? String.Empty).Trim(); }
        }

        public string DurationShortDisplayString
        {
            get { return durationShortDisplayString; }
            private set { durationShortDisplayString = (value ?? String.Empty).Trim(); }
        }

        public string PartnerDisplayNameFirst
        {
            get { return partnerDisplayNameFirst; }
            private set { partnerDisplayNameFirst = (value ?? String.Empty).Trim(); }
        }

        public string PartnerDisplayNameSecond
        {
            get { return partnerDisplayNameSecond; }
            private set { partnerDisplayNameSecond = (value ?? String.Empty).Trim(); }
        }

        public string TimeStarted
        {
            get { return timeStarted; }
            private set { timeStarted = (value ?? String.Empty).Trim(); }
        }

        public string TimeStartedSecond
        {
            get { return timeStartedSecond; }
            private set { timeStartedSecond = (value ?? String.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        private string additionalCallStateDescription;

        private string callDate;

        private string callTime;

        private string callDescription;

        private string durationLongDisplayString;
        private string durationShortDisplayString;

        private string partnerDisplayNameFirst;
        private string partnerDisplayNameSecond;

        private string timeStarted;
        private string timeStartedSecond;

        #endregion
    }
}
