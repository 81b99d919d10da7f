/*
 * Abstract base with a settable static Instance of IPictureManager; subclasses implement
 * GetContactPictures, taking contact ids and returning a string-to-string dictionary.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace CALBEREL.SoldeTor.Contacts
{
	public abstract class PictureManager : IPictureManager
	{
		public static IPictureManager Instance { get; set; }

		protected PictureManager()
		{
		}

		#region Abstract methods
		public abstract Dictionary<string, string> GetContactPictures(IEnumerable<string> contactIds);
		#endregion
	}
}
