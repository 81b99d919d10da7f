/*
 * Xamarin.Forms resource dictionary whose entries are defined in its compiled XAML.
 */
namespace CALBEREL.SoldeTor.UI.Styles {
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ButtonStyles : ResourceDictionary {
		public ButtonStyles() {
			// Loads the XAML-declared resources; without it the dictionary stays empty.
			InitializeComponent();
		}
	}
}
