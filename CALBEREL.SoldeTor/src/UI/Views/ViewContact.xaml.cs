/*
 * Shows one contact in a single WebViewUI. OnShown builds the URL from the server base URI, the
 * Base64-encoded ContactId, an optional FromChat flag and the raw service version. The URL's shape
 * depends on whether the server supports ModelFeaturesSms. OnUnload sends a ContactClose command,
 * and the connection state is shown through ViewBase on BoxView.
 */
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using System.Collections.Generic;
using Xamarin.Essentials;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewContact : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
    {
        #region Fields

        /// <summary>
        /// Built lazily by WebViews.
        /// </summary>
        private List<WebViewUI> webViews;
        #endregion

        #region Constructors

        public ViewContact()
        {
            InitializeComponent();

            this.webViews = null;

            this.ContactId = null;
            this.FromChat = false;
        }
        #endregion

        #region Properties

        public string ContactId { get; set; }

        public bool FromChat { get; set; }
        #endregion

        /// <summary>
        /// On first access this creates a list holding only WebViewUI; later accesses return that
        /// same list.
        /// </summary>
        public List<WebViewUI> WebViews => this.webViews ?? (this.webViews = new List<WebViewUI> { this.WebViewUI });

        public void OnShown()
        {
            string fromChatQueryString = string.Empty;

            // The flag is added only for servers with ModelFeaturesSms, for example "true&".
            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
            {
                fromChatQueryString = this.FromChat.ToString().ToLower() + "&";
            }

            // 0 is the id of the opened page. Use a page reference for urls, because multiple instances are possible.
            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
            {
                // With FromChat true, this yields "<base>Contacts/0?<base64 id>&true&<version>".
                WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Contacts/0?" + ContactId.ConvertToBase64() + "&" + fromChatQueryString + VersionInformation.Instance.ServiceVersionRaw;
            }
            else
            {
                // For older servers the id goes in the path. The flag is always empty in this
                // branch, giving "<base>Contacts/<base64 id>?<version>".
                WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Contacts/" + ContactId.ConvertToBase64() + "?" + fromChatQueryString + VersionInformation.Instance.ServiceVersionRaw;
            }

            // The current connection state is applied immediately, so the indicator matches it
            // when the page is shown.
            SetConnectionState(NavigationManager.Instance.ConnectionState);
        }

        public void OnUnload()
        {
            // The command is sent with all other arguments null.
            EventController.Instance.SendCommand("ContactClose", null, null, null);
        }

        public void SetConnectionState(ConnectionStates connectionState)
        {
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }
    }
}
