/*
 * Forms the root of the message hierarchy. The constructor fixes the contact id, direction, type
 * and timestamp, and each derived constructor passes those values up through every level. Of these
 * four, only Type has a protected setter, so a subclass can change it after construction.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationMessageBase
    {
        #region Constructors and Destructor

        public ConversationMessageBase(string contactId, ConversationMessageDirections direction, ConversationMessageTypes type, DateTime timeStamp)
        {
            ContactId = contactId;

            Direction = direction;

            TimeStamp = timeStamp;

            Type = type;
        }

        #endregion

        #region Public Properties

        public string ContactId
        {
            get { return contactId; }
            // ContactId, Id and IdToRemove all trim their input and store an empty string for
            // null. A null contactId argument therefore reads back as empty.
            private set { contactId = (value ?? String.Empty).Trim(); }
        }

        public ConversationMessageDirections Direction { get; private set; }

        public string Id
        {
            get { return id; }
            set { id = (value ?? String.Empty).Trim(); }
        }

        public string IdToRemove
        {
            get { return idToRemove; }
            set { idToRemove = (value ?? String.Empty).Trim(); }
        }

        public bool IsSystemMessage { get; set; }

        public bool New { get; set; }

        public DateTime TimeStamp { get; private set; }

        public ConversationMessageTypes Type { get; protected set; }

        public bool Unread { get; set; }

        #endregion

        #region Private Fields

        private string contactId;

        private string id;
        private string idToRemove;

        #endregion
    }
}
