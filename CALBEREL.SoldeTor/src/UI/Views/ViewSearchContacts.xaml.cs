/*
 * Shows contact search in a web view. The URL is set each time the page is shown, and
 * SearchContactsClose is sent on unload.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewSearchContacts : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
	{
		#region membres

		private List<WebViewUI> webViews;

		#endregion

		#region proprietes

		/// <summary>
		/// Built on first read as a list holding only WebViewUI. The field starts at its default of
		/// null.
		/// </summary>
		public List<WebViewUI> WebViews { get { return webViews ?? (webViews = new List<WebViewUI> { WebViewUI }); } }

		#endregion

		public ViewSearchContacts()
		{
			InitializeComponent();

			// Connection state is applied once here at construction, not in OnShown, so later
			// changes arrive only through SetConnectionState.
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		public void OnShown()
		{
			WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "SearchContacts?" + VersionInformation.Instance.ServiceVersionRaw;
		}

		public void OnUnload()
		{
			EventController.Instance.SendCommand("SearchContactsClose");
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}
	}
}
