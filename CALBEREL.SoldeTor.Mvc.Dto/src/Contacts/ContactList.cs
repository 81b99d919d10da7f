/*
 * Bundles contacts and groups as two sequences for serialization. Both start null and are only set
 * by callers, so readers must handle null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class ContactList
    {
        #region Constructors and Destructor

        public ContactList()
        {
            Contacts = null;

            Groups = null;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public IEnumerable<Contact> Contacts { get; set; }

        [DataMember]
        public IEnumerable<ContactGroup> Groups { get; set; }

        #endregion
    }
}
