/*
 * Lightweight contact record whose source and id are fixed at construction while every other field
 * stays mutable. ProcessedDisplayName picks the first usable label from the names, company,
 * department and phone numbers. A contact therefore always yields some text, which may be empty.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class ContactLite
    {
        /// <summary>
        /// Numeric values are explicit, and Undefined is 0, which is also the enum's default value.
        /// </summary>
        public enum SourceType
        {
            Undefined = 0,
            GarveNix = 1,
            VDir = 2,
            Device = 3
        }

        public SourceType Source { get; }
        public string Id { get; }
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

        public ContactLite(SourceType source, string id)
        {
            Source = source;
            Id = id;
        }

        /// <summary>
        /// Falls back in this order: DisplayName, "First Last" when both names are set, either name
        /// alone, Company, Department, the first phone number, then empty. Whitespace-only values
        /// count as missing. For example, with DisplayName set to spaces, FirstName blank and
        /// LastName set, the result is LastName.
        /// </summary>
        public string ProcessedDisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(DisplayName))
                    return DisplayName;
                
                if (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName))
                    return FirstName + " " + LastName;

                if (!string.IsNullOrWhiteSpace(FirstName))
                    return FirstName;

                if (!string.IsNullOrWhiteSpace(LastName))
                    return LastName;

                if (!string.IsNullOrWhiteSpace(Company))
                    return Company;
                
                if (!string.IsNullOrWhiteSpace(Department))
                    return Department;
                
                string number = GetFirstAvailableNumber();
                if (!string.IsNullOrWhiteSpace(number))
                    return number;

                return string.Empty;
            }
        }
        
        /// <summary>
        /// Order is company, mobile, private, other, then other2. Whitespace-only entries are
        /// skipped, and an empty string is returned when none is set.
        /// </summary>
        private string GetFirstAvailableNumber()
        {
            if (!string.IsNullOrWhiteSpace(CompanyNumber))
                return CompanyNumber;
            
            if (!string.IsNullOrWhiteSpace(MobileNumber))
                return MobileNumber;
            
            if (!string.IsNullOrWhiteSpace(PrivateNumber))
                return PrivateNumber;
            
            if (!string.IsNullOrWhiteSpace(OtherNumber))
                return OtherNumber;
            
            if (!string.IsNullOrWhiteSpace(OtherNumber2))
                return OtherNumber2;

            return string.Empty;
        }
    }
}
