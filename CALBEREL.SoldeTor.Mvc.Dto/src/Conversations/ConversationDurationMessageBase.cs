/*
 * Adds a TimeSpan duration to the base message. The constructor sets it once, and its private
 * setter means only this class can change it.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationDurationMessageBase : ConversationMessageBase
    {
        #region Constructors and Destructor

        public ConversationDurationMessageBase(string contactId, ConversationMessageDirections direction, ConversationMessageTypes type, DateTime timeStamp, TimeSpan duration)
            : base(contactId, direction, type, timeStamp)
        {
            Duration = duration;
        }

        #endregion

        #region Public Properties

        public TimeSpan Duration { get; private set; }

        #endregion
    }
}
