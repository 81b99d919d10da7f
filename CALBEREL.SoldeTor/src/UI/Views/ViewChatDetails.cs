/*
 * Shows chat details in a web view, loaded from a URL built from the service base URI and version,
 * and manages an add-member toolbar button through SetEnabled. The isMeeting flag passed to
 * SetEnabled decides which members view DisplayViewMembers opens. Unloading the page sends a
 * "ChatDetailsClose" command.
 */
using System;
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewChatDetails : ContentPage, IViewConnectionState, IViewSetEnabled, IViewShown, IViewUnload, IViewWebView
    {
        private bool isMeeting;
        private List<WebViewUI> webViews;
        private bool isEnabled;

        public ViewChatDetails()
        {
            InitializeComponent();

            this.isMeeting = false;
			this.webViews = null;
        }

		public List<WebViewUI> WebViews
		{
			get
			{
				// Lazily creates a single-element list holding the page's WebViewUI and reuses it
				// on later reads.
				return this.webViews ?? (this.webViews = new List<WebViewUI> { this.WebViewUI });
			}
		}

		public async void DisplayViewMembers()
		{
			await NavigationManager.Instance.DisplayViewMembers(isMeeting ? ViewTypes.Meeting : ViewTypes.ChatDetails);
		}

		public void OnShown()
        {
			// The version is appended as a query string ("ChatDetails?…") when the
			// ModelFeaturesSms check passes, and otherwise as a path segment ("ChatDetails/…").
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
			{
				this.WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "ChatDetails?" + VersionInformation.Instance.ServiceVersionRaw;
			}
			else
			{
				this.WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "ChatDetails/" + VersionInformation.Instance.ServiceVersionRaw;
			}
			this.SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

        public void OnUnload()
        {
			EventController.Instance.SendCommand("ChatDetailsClose");
		}

        public void SetConnectionState(ConnectionStates connectionState)
        {
            // We also have to update our local "BoxView".
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }

		/// <summary>
		/// The previous isEnabled value is compared so the add-member button is added only on a
		/// false-to-true change; repeated true calls add nothing, and false clears all toolbar
		/// items.
		/// </summary>
		public void SetEnabled(bool isEnabled, bool isMeeting, bool isConference)
		{
			((ILog)LogUncategorized.Instance).Write(() => String.Format("ViewChatDetails.SetEnabled. isEnabled = [{0}], isMeeting = [{1}].", isEnabled, isMeeting));

			this.isMeeting = isMeeting;

			// Update "ToolbarItems"
			if (isEnabled)
			{
				if (!this.isEnabled)
				{
					this.ToolbarItems.Add(this.CreateAddMemberToolbarItem());
				}
			}
			else
			{
				this.ToolbarItems.Clear();
			}
			this.isEnabled = isEnabled;
		}

		private ToolbarItem CreateAddMemberToolbarItem()
		{
			return new ToolbarItem(string.Empty, "ToolbarItemPlus", new Action(() =>
			{
				// The button calls into the page's script instead of navigating directly.
				NavigationManager.Instance.EvaluateJavascript("$.app.chatDetails.displayViewMembers");
			}));
		}
    }
}
