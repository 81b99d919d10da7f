/*
 * Shows a connection test driven by ViewModelConnectionTest. While the page is visible it listens
 * to the view model's PropertyChanged and starts the test through ViewOnAppearing. When TestResult
 * changes, the open icon is shown only for a failure. Tapping a failed result toggles the
 * error-resolution panel and swaps the icons. A button sends device and version details plus the
 * protocol text through LogSender.
 */
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Models;
using CALBEREL.SoldeTor.UI.ViewModels;
using CALBEREL.SoldeTor.UI.Views;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewConnectionTest : ContentPage
    {
        #region Constructors

        public ViewConnectionTest()
        {
            InitializeComponent();

            var viewModel = (ViewModelConnectionTest)BindingContext;
            // BindingContext must already be a ViewModelConnectionTest after InitializeComponent;
            // the direct cast throws otherwise.
            ButtonRestartTest.Text = viewModel.RestartTestButtonText.ToUpper();
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// The handler is attached before ViewOnAppearing so that changes raised when the test
        /// starts reach it. OnDisappearing detaches it, so the view model holds no handler while
        /// the page is away.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as ViewModelConnectionTest).PropertyChanged += ViewConnectionTest_PropertyChanged;
            (BindingContext as ViewModelConnectionTest).ViewOnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as ViewModelConnectionTest).PropertyChanged -= ViewConnectionTest_PropertyChanged;
        }
        #endregion

        private void ViewConnectionTest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var viewModel = (ViewModelConnectionTest)this.BindingContext;

            if (string.Equals(e.PropertyName, nameof(viewModel.TestResult)))
            {
                // Any TestResult change hides the close icon. The open icon appears only for
                // Failed. Panel visibility is not changed here.
                IconOpen.IsVisible = viewModel.TestResult == ConnectionTestResult.Failed;
                IconClose.IsVisible = false;
            }
        }

        protected async void ButtonSendTestData_Clicked(object sender, EventArgs args)
        {
            // The button stays disabled while the send is awaited, which blocks repeated
            // submissions.
            ButtonSendTestData.IsEnabled = false;
            var testResult = ((ViewModelConnectionTest)(BindingContext)).TestResultProtocolDescription.ToString();
            var versions = VersionInformation.Instance;
            // The message has the form "device, version, serviceVersion", then two "\n\r" pairs,
            // then the protocol text.
            var message = $"{versions.Device}, {versions.Version}, {versions.ServiceVersion}" + "\n\r" + "\n\r" + testResult;

            await Logging.LogSender.Send(this, message);
            ButtonSendTestData.IsEnabled = true;
        }

        protected void OnTestResultTapped(object sender, EventArgs e)
        {
            if (((ViewModelConnectionTest)BindingContext).TestResult == ConnectionTestResult.Failed)
            {
                // The panel toggles only for a failed result. The icons mirror it: open while
                // collapsed, close while expanded.
                LayoutErrorResolveSuggestion.IsVisible = !LayoutErrorResolveSuggestion.IsVisible;
                IconOpen.IsVisible = !LayoutErrorResolveSuggestion.IsVisible;
                IconClose.IsVisible = LayoutErrorResolveSuggestion.IsVisible;
            }
        }
    }
}
