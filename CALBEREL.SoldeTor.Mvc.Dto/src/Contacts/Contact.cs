/*
 * Carries one contact's address, phone, mail and presence data as a data contract. Every string
 * property normalizes on assignment: null becomes an empty string and surrounding whitespace is
 * trimmed. The constructor pushes null through those setters, so a new instance has empty strings,
 * false flags, zero media states, a fresh ContactPresence and Source set to User. IsEmpty and
 * SourceId are computed from the stored fields on each read and are serialized as well. Their
 * empty private setters discard any incoming value.
 */
using System;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Contacts
{
    [DataContract]
    public class Contact
    {
        #region Constructors and Destructor

        /// <summary>
        /// Every reference property ends up non-null here, because the string setters turn null
        /// into an empty string and Presence gets its own instance.
        /// </summary>
        public Contact()
        {
            // Each assignment in the chain yields the null it was given, so every setter receives
            // null and stores an empty string.
            AdapterDisplayName = City = CnoCompany = CnoMobile = CnoOther = CnoOther2 = CnoPrivate = Company = Country = Department = DisplayName = EMail1 = EMail2 = Firstname = GroupId = Id = Name = PostalCode = Street = null;

            IsInternal = IsModerator = IsOrganizer = IsSelf = false;

            MediaStatusChat = MediaStatusDesktopSharing = MediaStatusSpeech = 0;

            // Presence is never null right after construction, but its public setter can still
            // replace it with null later.
            Presence = new ContactPresence();

            // Id is empty at this point, so SourceId reads "User-" until Id is set.
            Source = ContactSources.User;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public string AdapterDisplayName
        {
            get { return adapterDisplayName; }
            // All string properties here use the same normalization. For example, "  abc " is
            // stored as "abc", and null or whitespace-only input is stored as an empty string.
            set { adapterDisplayName = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string City
        {
            get { return city; }
            set { city = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CnoCompany
        {
            get { return cnoCompany; }
            set { cnoCompany = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CnoMobile
        {
            get { return cnoMobile; }
            set { cnoMobile = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CnoOther
        {
            get { return cnoOther; }
            set { cnoOther = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CnoOther2
        {
            get { return cnoOther2; }
            set { cnoOther2 = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string CnoPrivate
        {
            get { return cnoPrivate; }
            set { cnoPrivate = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Company
        {
            get { return company; }
            set { company = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Country
        {
            get { return country; }
            set { country = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Department
        {
            get { return department; }
            set { department = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string EMail1
        {
            get { return eMail1; }
            set { eMail1 = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string EMail2
        {
            get { return eMail2; }
            set { eMail2 = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Firstname
        {
            get { return firstname; }
            set { firstname = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string GroupId
        {
            get { return groupId; }
            set { groupId = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public bool IsEmpty
        {
            get
            {
                // True only when all 16 listed text fields are empty. AdapterDisplayName, GroupId,
                // Id, the flags, the media states and Presence are not checked. Because the
                // setters trim, a contact whose only data is City = "   " still counts as empty,
                // and so does a contact with only Id set.
                return String.IsNullOrEmpty(City)
                    && String.IsNullOrEmpty(CnoCompany)
                    && String.IsNullOrEmpty(CnoMobile)
                    && String.IsNullOrEmpty(CnoOther)
                    && String.IsNullOrEmpty(CnoOther2)
                    && String.IsNullOrEmpty(CnoPrivate)
                    && String.IsNullOrEmpty(Company)
                    && String.IsNullOrEmpty(Country)
                    && String.IsNullOrEmpty(Department)
                    && String.IsNullOrEmpty(DisplayName)
                    && String.IsNullOrEmpty(EMail1)
                    && String.IsNullOrEmpty(EMail2)
                    && String.IsNullOrEmpty(Firstname)
                    && String.IsNullOrEmpty(Name)
                    && String.IsNullOrEmpty(PostalCode)
                    && String.IsNullOrEmpty(Street);
            }
            // The empty setter gives the data contract serializer an accessor to write to. Any
            // deserialized value is dropped, and the getter recomputes the result from the fields.
            private set
            {
            }
        }

        [DataMember]
        public bool IsInternal { get; set; }

        [DataMember]
        public bool IsModerator { get; set; }

        [DataMember]
        public bool IsOrganizer { get; set; }

        [DataMember]
        public bool IsSelf { get; set; }

        [DataMember]
        public int MediaStatusChat { get; set; }

        [DataMember]
        public int MediaStatusDesktopSharing { get; set; }

        [DataMember]
        public int MediaStatusSpeech { get; set; }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public string PostalCode
        {
            get { return postalCode; }
            set { postalCode = (value ?? String.Empty).Trim(); }
        }

        [DataMember]
        public ContactPresence Presence { get; set; }

        #region Public Properties

        /// <summary>
        /// The enum name of this property forms the prefix of SourceId, so renaming a
        /// ContactSources member changes every SourceId produced.
        /// </summary>
        [DataMember]
        public ContactSources Source { get; set; }

        [DataMember]
        public string SourceId
        {
            // Joins the enum name of Source, a hyphen and Id. For example, Source = VDir with Id
            // "17" gives "VDir-17". A change to Source or Id changes this key at once.
            get { return Source + "-" + Id; }
            // As with IsEmpty, this setter only serves serialization, and the value is always
            // rebuilt from Source and Id.
            private set { }
        }

        #endregion


        [DataMember]
        public string Street
        {
            get { return street; }
            set { street = (value ?? String.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// These fields are null only until the constructor runs the setters. After that they hold
        /// only trimmed, non-null values written through the properties.
        /// </summary>
        private string adapterDisplayName;
        private string city;
        private string cnoCompany;
        private string cnoMobile;
        private string cnoOther;
        private string cnoOther2;
        private string cnoPrivate;
        private string company;
        private string country;
        private string department;
        private string displayName;
        private string eMail1;
        private string eMail2;
        private string firstname;
        private string groupId;
        private string id;
        private string name;
        private string postalCode;
        private string street;

        #endregion
    }
}
