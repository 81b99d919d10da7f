/*
 * Shows a journal item as a web page inside the single WebViewUI control and reports a close to
 * the event controller when the view goes away. JournalItemId must be set before OnShown, because
 * OnShown builds the page address from it, the service base URI and the raw service version.
 * OnUnload puts audio into its inactive state, but only if audio was set up, then sends the close
 * command.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Decorators;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewJournalItem : IViewConnectionState, IViewShown, IViewUnload, IViewWebView
    {
        #region Public members

        public ViewJournalItem()
        {
            this.InitializeComponent();

            this.webViews = null;

            JournalItemId = null;
        }

        public string JournalItemId { get; set; }

        public List<WebViewUI> WebViews
        {
            // The list is built on first access and holds only WebViewUI; later calls return that
            // same list instance.
            get { return this.webViews ?? (this.webViews = new List<WebViewUI> { this.WebViewUI }); }
        }

        #endregion

        #region Private members

        private List<WebViewUI> webViews;

        #endregion

        #region IViewShown

         public void OnShown()
        {
            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
            {
                // When the version check passes, the path ends in the fixed segment 0 and the
                // encoded id moves into the query, followed by the version after '&', e.g.
                // <base>JournalItems/0?<id>&<version>. The base URI is joined with no separator,
                // so it must end with a slash.
                this.WebViewUI.Source = $"{Net.RequestInfo.Uri.AbsoluteUri}JournalItems/0?{JournalItemId.ConvertToBase64()}&{VersionInformation.Instance.ServiceVersionRaw}";
            }
            else
            {
                // Older form: the encoded id is the path segment and the version is the whole
                // query, e.g. <base>JournalItems/<id>?<version>.
                this.WebViewUI.Source = $"{Net.RequestInfo.Uri.AbsoluteUri}JournalItems/{JournalItemId.ConvertToBase64()}?{VersionInformation.Instance.ServiceVersionRaw}";
            }
            
            // Brings the BoxView indicator in line with the current connection state the first
            // time the page is shown.
            SetConnectionState(NavigationManager.Instance.ConnectionState);
        }

        #endregion

        #region IViewUnload

        public void OnUnload()
        {
            // A null Audio instance means audio was never set up, so there is nothing to
            // deactivate.
            if (Environment.Core.Audio.Instance != null) // Audio initialized
            {
                global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2($"Set Audio to inactive");
                Environment.Core.Audio.Instance.SetInactive();
            }

            // Sent on every unload, whether or not audio was active.
            Net.EventController.Instance.SendCommand("JournalItemClose");
        }

        #endregion

        #region IViewConnectionState

        public void SetConnectionState(Net.ConnectionStates connectionState)
        {
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }

        #endregion
    }
}
