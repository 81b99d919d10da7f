/*
 * Code-behind for a resource dictionary filled from its paired XAML markup, which is compiled at
 * build time rather than parsed at runtime.
 */
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CALBEREL.SoldeTor.UI.Resources;

namespace CALBEREL.SoldeTor.UI.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EntryStyles : ResourceDictionary
	{
		#region Constructors

		public EntryStyles ()
		{
			// Generated from the XAML; it adds the declared resources to this dictionary.
			InitializeComponent ();
		}

		#endregion
	}
}
