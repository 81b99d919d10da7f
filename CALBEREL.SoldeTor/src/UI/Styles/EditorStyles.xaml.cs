/*
 * Code-behind for a resource dictionary whose entries come from its paired XAML, compiled at build
 * time.
 */
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditorStyles : ResourceDictionary
	{
		#region Constructors

		public EditorStyles ()
		{
			// Loads the XAML-defined resources; skipping it leaves the dictionary empty.
			InitializeComponent ();
		}

		#endregion
	}
}
