/*
 * Carries source ids, a view name and a timestamp. SourceIds and View start null, and TimeStamp is
 * never set here, so it defaults to DateTime.MinValue. View is a plain string in this type, not a
 * ContactViews value.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class ContactMonitorInfo
    {
        #region Constructors and Destructor

        public ContactMonitorInfo()
        {
            SourceIds = null;

            View = null;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public string[] SourceIds { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public string View { get; set; }

        #endregion
    }
}
