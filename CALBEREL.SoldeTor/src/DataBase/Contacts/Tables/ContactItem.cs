/*
 * Maps ContactLite contacts to and from a flat SQLite row keyed by Id, copying the same set of
 * fields in each direction. ToContactLite and From do the copying, and the two explicit casts
 * delegate to them, so all four share one field mapping.
 */
using System;
using SQLite;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.DataBase.Contacts.Tables
{
    // SQLite database table
    internal class ContactItem
    {
        /// <summary>
        /// Only Id forms the key; Source is an ordinary column.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public ContactLite.SourceType Source { get; set; }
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

        /// <summary>
        /// Source and Id go through the ContactLite constructor, and every other stored field goes
        /// through the object initializer.
        /// </summary>
        public ContactLite ToContactLite()
            => new ContactLite(Source, Id) { IsUserContact = IsUserContact, FirstName = FirstName, LastName = LastName, DisplayName = DisplayName, Company = Company, Department = Department, City = City, CompanyNumber = CompanyNumber, MobileNumber = MobileNumber, PrivateNumber = PrivateNumber, OtherNumber = OtherNumber, OtherNumber2 = OtherNumber2, HasPhoto = HasPhoto };

        /// <summary>
        /// A null contact throws ArgumentNullException rather than producing an empty row.
        /// </summary>
        public static ContactItem From(ContactLite contact)
        {
            if (contact == null)
                throw new ArgumentNullException(nameof(contact));

            return new ContactItem() { Source = contact.Source, Id = contact.Id, IsUserContact = contact.IsUserContact, FirstName = contact.FirstName, LastName = contact.LastName, DisplayName = contact.DisplayName, Company = contact.Company, Department = contact.Department, City = contact.City, CompanyNumber = contact.CompanyNumber, MobileNumber = contact.MobileNumber, PrivateNumber = contact.PrivateNumber, OtherNumber = contact.OtherNumber, OtherNumber2 = contact.OtherNumber2, HasPhoto = contact.HasPhoto };
        }

        public static explicit operator ContactLite(ContactItem item)
        {
            // Without this check, a null cast would fail later inside ToContactLite with a
            // NullReferenceException instead.
            if (item == null)
                throw new ArgumentNullException($"{nameof(item)}");

            return item.ToContactLite();
        }

        /// <summary>
        /// The null check for this direction lives in From, which throws ArgumentNullException.
        /// </summary>
        public static explicit operator ContactItem(ContactLite contact)
        {
            return From(contact);
        }
    }
}
