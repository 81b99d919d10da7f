/*
 * Names a contact group by Id and Name. Both are data members that trim their input and store an
 * empty string for null, so the constructor's null assignment leaves both empty rather than null.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class ContactGroup
    {
        #region Constructors and Destructor

        public ContactGroup()
        {
            Id = Name = null;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = (value ?? String.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        private string id;
        private string name;

        #endregion
    }
}
