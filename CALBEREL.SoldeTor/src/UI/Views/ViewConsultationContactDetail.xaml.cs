/*
 * A Xamarin.Forms page that tells its view model when it is shown and hidden, provided the binding
 * context is a ViewModelConsultationContactDetail that implements IViewModelConsultPage; otherwise
 * both events do nothing.
 */
using Xamarin.Forms;

using CALBEREL.SoldeTor.UI.ViewModels;

namespace CALBEREL.SoldeTor.UI.Views
{
	public partial class ViewConsultationContactDetail : ContentPage, IModalPage
	{
		public ViewConsultationContactDetail ()
		{
			InitializeComponent ();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Schreibt, dass die Contact-Detail-Seite aufgerufen wurde
			ViewModelConsultationContactDetail viewmodel = this.BindingContext as ViewModelConsultationContactDetail;
			(viewmodel as IViewModelConsultPage)?.OnAppearView();
		}

		protected override void OnDisappearing()
		{
			// The view model hears of the disappearance before the base handling runs, the reverse
			// of the order used on appearing.
			ViewModelConsultationContactDetail viewmodel = this.BindingContext as ViewModelConsultationContactDetail;
			(viewmodel as IViewModelConsultPage)?.OnDisappearView();

			base.OnDisappearing();
		}
	}
}
