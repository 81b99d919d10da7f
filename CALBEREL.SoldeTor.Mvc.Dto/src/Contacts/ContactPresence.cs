/*
 * Holds a contact's presence details as a data contract, and every string property trims its value
 * and turns null into an empty string. The constructor sends null through seven of the eight
 * string setters, so those read as empty, and sets both icon numbers to zero.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class ContactPresence
    {
        #region Constructors and Destructor

        public ContactPresence()
        {
            ShortInfoText = PresenceInfo = NextAppointment = ForwardInfo = FollowMeForwardingInfo = CompanyInfo = ACDInfo = null;

            PresenceStatusIconId = 0;

            ShortInfoStateIcon = 0;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public string ACDInfo
        {
            get { return acdInfo; }
            set { acdInfo = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CompanyInfo
        {
            get { return companyInfo; }
            set { companyInfo = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string FollowMeForwardingInfo
        {
            get { return followMeForwardingInfo; }
            set { followMeForwardingInfo = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string ForwardInfo
        {
            get { return forwardInfo; }
            set { forwardInfo = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string NextAppointment
        {
            get { return nextAppointment; }
            set { nextAppointment = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string PresenceInfo
        {
            get { return presenceInfo; }
            set { presenceInfo = (value ?? String.Empty).Trim(); }
        }

        /// <summary>
        /// The type is a byte, so icon ids range from 0 to 255.
        /// </summary>
        [DataMember]
        public byte PresenceStatusIconId { get; set; }

        [DataMember]
        public int ShortInfoStateIcon { get; set; }

        [DataMember]
        public string ShortInfoText
        {
            get { return shortInfoText; }
            set { shortInfoText = (value ?? String.Empty).Trim(); }
        }

        /// <summary>
        /// The constructor does not assign PresenceFlags, so it reads null until it is first set,
        /// unlike the other strings in this class.
        /// </summary>
        [DataMember]
        public string PresenceFlags
        {
            get { return presenceFlags; }
            set { presenceFlags = (value ?? String.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        private string acdInfo;

        private string companyInfo;

        private string followMeForwardingInfo;

        private string forwardInfo;

        private string nextAppointment;

        private string presenceInfo;

        private string shortInfoText;
        private string presenceFlags;

        #endregion
    }
}
