/*
 * Shows one meeting in a web view. When shown, it points the view at a URL made from the request
 * base URI, the encoded MeetingId and the raw service version, then applies the current connection
 * state. On unload it sends MeetingClose with the same MeetingId.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewMeeting : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
	{
		#region membres

		private List<WebViewUI> webViews;

		#endregion

		#region proprietes

		public string MeetingId { get; set; }
		/// <summary>
		/// Created on first read as a one-item list holding the page's WebViewUI. The constructor
		/// nulls the field so that this lazy path runs.
		/// </summary>
		public List<WebViewUI> WebViews { get { return webViews ?? (webViews = new List<WebViewUI> { WebViewUI }); } }

		#endregion

		public ViewMeeting()
		{
			InitializeComponent();
			webViews = null;

			MeetingId = null;
		}

		public void OnShown()
		{
			// Services that pass the ModelFeaturesSms check take the id in the query
			// (Meetings/0?<id>&<version>). Others take it in the path (Meetings/<id>?<version>).
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
			{
				WebViewUI.Source = 
					RequestInfo.Uri.AbsoluteUri + "Meetings/0?" + MeetingId.ConvertToBase64() + "&" + VersionInformation.Instance.ServiceVersionRaw;
			}
			else
			{
				WebViewUI.Source =
					RequestInfo.Uri.AbsoluteUri + "Meetings/" + MeetingId.ConvertToBase64() + "?" + VersionInformation.Instance.ServiceVersionRaw;
			}
			
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		public void OnUnload()
		{
			EventController.Instance.SendCommand("MeetingClose", MeetingId);
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}
	}
}
