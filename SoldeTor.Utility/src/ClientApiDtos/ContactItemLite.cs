namespace SoldeTor.Utility.ClientApiDtos
{
    /// <summary>
    /// Wire form of a contact in the lite contact replies; DtoConverter turns it into a
    /// Server.Models.ContactLite.
    /// </summary>
    public class ContactItemLite
    {
        public ContactItemLite()
        {
        }

        public string ContactGuid { get; set; }
        public bool IsUserContact { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string City { get; set; }
        public string CompanyNumber { get; set; }
        public string MobileNumber { get; set; }
        public string PrivateNumber { get; set; }
        public string OtherNumber { get; set; }
        public string OtherNumber2 { get; set; }
        public bool HasPhoto { get; set; }
    }
}
