/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelStyles : ResourceDictionary
    {
        public LabelStyles()
        {
            // Without this call the dictionary has no entries.
            InitializeComponent();
        }
    }
}
