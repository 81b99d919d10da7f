/*
 * Identifies a contact together with the view it was requested for. SourceId and ViewId trim their
 * input and replace null with an empty string, so both read empty after construction. View starts
 * as ContactViews.Unknown, whose value is 3.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class ContactInfo
    {
        #region Constructors and Destructor

        public ContactInfo()
        {
            SourceId = null;
            View = ContactViews.Unknown;
            ViewId = null;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public string SourceId
        {
            get { return sourceId; }
            set { sourceId = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public ContactViews View { get; set; }

        [DataMember]
        public string ViewId
        {
            get { return viewId; }
            set { viewId = (value ?? String.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        private string sourceId;

        private string viewId;

        #endregion
    }
}
