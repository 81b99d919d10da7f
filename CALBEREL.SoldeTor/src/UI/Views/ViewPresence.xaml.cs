/*
 * Shows presence in a web view. The URL may carry a lower-case DisplayPatterns flag, depending on
 * a service version check. On unload it sends PresenceClose only when another version check
 * passes. Connection state is applied each time the page is shown.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewPresence : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
	{
		#region membres

		private List<WebViewUI> webViews;

		#endregion

		#region proprietes

		public bool DisplayPatterns { get; set; }
		/// <summary>
		/// Built on first read as a list holding only WebViewUI.
		/// </summary>
		public List<WebViewUI> WebViews { get { return webViews ?? (webViews = new List<WebViewUI> { WebViewUI }); } }

		#endregion

		public ViewPresence()
		{
			InitializeComponent();
			webViews = null;

			DisplayPatterns = false;
		}

		public void OnShown()
		{
			var displayPatterns = string.Empty;

			// The flag and its trailing "&" are added only when the ChatSessionId check passes.
			// For example, true gives "Presence?true&<version>", while a failed check gives
			// "Presence?<version>".
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
			{
				displayPatterns = DisplayPatterns.ToString().ToLower() + "&";
			}

			WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Presence?" + displayPatterns + VersionInformation.Instance.ServiceVersionRaw;
			
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		public void OnUnload()
		{
			// The close command is sent only when the PresenceClose check passes, so otherwise
			// unloading sends nothing.
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.PresenceClose))
			{
				EventController.Instance.SendCommand("PresenceClose");
			}
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
