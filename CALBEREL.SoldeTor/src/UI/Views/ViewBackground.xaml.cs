/*
 * Code-behind for a page with no logic beyond loading its XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewBackground : ContentPage
    {
        #region Constructors

        public ViewBackground()
        {
            InitializeComponent();
        }

        #endregion
    }
}
