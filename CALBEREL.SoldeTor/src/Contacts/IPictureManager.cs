using SoldeTor.Utility.Server.Models;
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Contacts
{
	/// <summary>
	/// Glue interface, providing all functionality around loading, buffering and saving pictures.
	/// </summary>
	public interface IPictureManager
	{
		/// <summary>
		/// For a given enumerable of contacts, load the pictures for each contact and save it in a dictionary. Whenever a picture could
		/// not be loaded, the contact is not added to the dictionary.
		/// </summary>
		/// <param name="contactIds">List of contact ids to load the pictures for.</param>
		/// <returns>Dictionary of contact ids mapping to base64 encoded picture data.</returns>
		Dictionary<string, string> GetContactPictures(IEnumerable<string> contactIds);
	}
}
