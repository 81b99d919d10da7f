/*
 * Shows a modal consultation page whose view model is repopulated each time the page appears. On
 * iOS, scrolling the list hides the keyboard. Tapping a cell bound to a ViewItemContact runs that
 * item's PrimaryCommand, and group headers with no text are collapsed to almost no height.
 */
using CALBEREL.SoldeTor.Services.Misc;
using CALBEREL.SoldeTor.UI.ViewItems;
using CALBEREL.SoldeTor.UI.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewConsultation : ContentPage, IModalPage
    {
        #region Constructors

        public ViewConsultation()
        {
            InitializeComponent();
            // Pages pushed from this one show an empty back-button title.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        #endregion

        #region Overridden methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = BindingContext as ViewModelConsultation;
            // Population is skipped when BindingContext is not a ViewModelConsultation.
            viewModel?.Populate();
            // The Scrolled handler is attached here and detached in OnDisappearing, so repeated
            // appearances do not stack duplicate handlers.
            ConsultationListView.Scrolled += ConsultationListView_Scrolled;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ConsultationListView.Scrolled -= ConsultationListView_Scrolled;
        }
        #endregion

        private void ConsultationListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (Device.RuntimePlatform.Equals(RuntimePlatform.iOS))
            {
                // If no IKeyboardHelper implementation is registered, the null-conditional call
                // does nothing.
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell != null)
            {
                if (viewCell.BindingContext != null)
                {
                    if (viewCell.BindingContext is ViewItemContact viewItemContact)
                    {
                        // The page itself is passed as the command parameter.
                        viewItemContact.PrimaryCommand?.Execute(this);
                    }
                }
            }
        }

        private void OnGroupHeaderCellBindingContextChanged(object sender, EventArgs a)
        {
            var viewCell = (ViewCell)sender;

            var label = (Label)viewCell.View.FindByName("SectionHeaderLabel");

            // A header with an empty label gets a near-zero height; any header with text gets 30.
            if (string.IsNullOrEmpty(label.Text))
            {
                viewCell.Height = 0.001;
            }
            else
            {
                viewCell.Height = 30;
            }
        }
    }
}
