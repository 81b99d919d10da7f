using System;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Views
{
    /// <summary>
    /// The hidden page opened by seven quick taps on the version; it has no navigation bar, so a
    /// tap closes it.
    /// </summary>
    public partial class ViewEasterEgg : ContentPage
    {
        public ViewEasterEgg()
        {
            InitializeComponent();
        }

        private async void Page_Tapped(object sender, EventArgs e)
        {
            if (NavigationManager.Instance.IsModalView)
            {
                await NavigationManager.Instance.PopModalAsync(true);
            }
            else
            {
                await NavigationManager.Instance.PopAsync();
            }
        }
    }
}
