using CALBEREL.SoldeTor.Environment;
using SoldeTor.Utility.Server.Models;
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Contacts
{
	/// <summary>
	/// Internal interface that operates on Contact objects for a search/filtering operation.
	/// </summary>
	interface IContactSearch
	{
		/// <summary>
		/// Determine if this search pattern matches the contact member.
		/// </summary>
		/// <param name="contact">Contact member to check for search pattern matching.</param>
		bool Match(ContactLite contact);

		/// <summary>
		/// Apply filtering on contact enumerable and results filtered list.
		/// </summary>
		/// <param name="input">Enumerable of <see cref="ContactLite"/> member to be filtered.</param>
		/// <returns>Enumerable of filtered <see cref="ContactLite"/> member.</returns>
		IEnumerable<ContactLite> Filter(IEnumerable<ContactLite> input);
	}
}
