// Stand-in for Xamarin.Contacts (Xamarin.Mobile): the phone's address book, kept as a JSON file in the stand-in's data folder that the host fills.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Contacts
{
	public enum PhoneType { Home, HomeFax, Work, WorkFax, Pager, Mobile, Other }
	public enum EmailType { Home, Work, Other }
	public enum AddressType { Home, Work, Other }
	public enum OrganizationType { Work, Other }

	public class Phone { public string Number { get; set; } public PhoneType Type { get; set; } public string Label { get; set; } }
	public class Email { public string Address { get; set; } public EmailType Type { get; set; } public string Label { get; set; } }
	public class Address { public string StreetAddress { get; set; } public string City { get; set; } public string Region { get; set; } public string Country { get; set; } public string PostalCode { get; set; } public AddressType Type { get; set; } public string Label { get; set; } }
	public class Organization { public string Name { get; set; } public string ContactTitle { get; set; } public OrganizationType Type { get; set; } public string Label { get; set; } }

	public class Contact
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string Nickname { get; set; }
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public List<Phone> Phones { get; set; } = new List<Phone>();
		public List<Email> Emails { get; set; } = new List<Email>();
		public List<Address> Addresses { get; set; } = new List<Address>();
		public List<Organization> Organizations { get; set; } = new List<Organization>();
		/// <summary>The photo as image bytes (PNG or JPEG), if the contact has one.</summary>
		public byte[] Photo { get; set; }
		public global::Android.Graphics.Bitmap GetThumbnail() => Photo == null ? null : global::Android.Graphics.BitmapFactory.DecodeByteArray(Photo, 0, Photo.Length);
	}

	public class AddressBook : IQueryable<Contact>
	{
		readonly IQueryable<Contact> contacts;
		/// <summary>
		/// The file is read once, here in the constructor, so contacts written after an AddressBook
		/// is made don't show in it; Xamarin.Contacts queries the phone's contacts provider
		/// instead.
		/// </summary>
		public AddressBook(global::Android.Content.Context context) { contacts = Read().AsQueryable(); }

		/// <summary>The address book file of the stand-in phone.</summary>
		public static string FilePath => Path.Combine(global::Android.Host.AndroidHost.DataDirectory, "contacts.json");
		public static void Write(IEnumerable<Contact> contacts) { Directory.CreateDirectory(Path.GetDirectoryName(FilePath)); File.WriteAllText(FilePath, JsonSerializer.Serialize(contacts.ToList())); }
		static List<Contact> Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Contact>>(File.ReadAllText(FilePath)) : new List<Contact>();

		/// <summary>
		/// This is stored but never read, so both settings give the same contacts; in
		/// Xamarin.Contacts it chooses between aggregated and raw contacts.
		/// </summary>
		public bool PreferContactAggregation { get; set; }
		public bool IsReadOnly => true;
		public bool SupportsFiltering => true;
		public bool LoadSupported => true;

		public Task<bool> RequestPermission()
		{
			var p = global::Android.Manifest.Permission.ReadContacts;
			if (global::Android.Host.AndroidHost.CheckPermission(p) == global::Android.Content.PM.Permission.Granted) return Task.FromResult(true);
			if (!global::Android.Host.AndroidHost.PermissionAnswer(p)) return Task.FromResult(false);
			global::Android.Host.AndroidHost.Grant(p);
			return Task.FromResult(true);
		}

		public Contact Load(string id) => contacts.FirstOrDefault(c => c.Id == id);

		public IEnumerator<Contact> GetEnumerator() => contacts.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public System.Type ElementType => contacts.ElementType;
		public System.Linq.Expressions.Expression Expression => contacts.Expression;
		public IQueryProvider Provider => contacts.Provider;
	}
}
