/*
 * Opens a reminder in a web view. Its query is built from whichever of the reminder, contact,
 * phone and journal item ids are non-empty, each value encoded. On unload it sends ReminderClose
 * with ReminderId. The constructor leaves all four ids null, so a caller sets them before the page
 * is shown.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewReminder : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
	{
		#region membres

		private List<WebViewUI> webViews;

		#endregion

		#region proprietes

		public string ReminderId { get; set; }
		public string ContactId { get; set; }
		public string JournalItemId { get; set; }
		public string PhoneNumber { get; set; }


		public List<WebViewUI> WebViews { get { return webViews ?? (webViews = new List<WebViewUI> { WebViewUI }); } }

		#endregion

		public ViewReminder()
		{
			InitializeComponent();
			webViews = null;
		}

		public void OnShown()
		{
			// If the ModelFeaturesSms check fails, Source is never set, but the connection state
			// is still applied below.
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
			{
				// Each present id adds "Name=<encoded>&", and the trailing "&" divides it from the
				// version that comes last. For example, only ContactId set gives
				// "Reminder/?ContactId=<enc>&<version>", and none set gives "Reminder/?<version>".
				var reminderUrl = RequestInfo.Uri.AbsoluteUri + "Reminder/?";

				if (!string.IsNullOrEmpty(ReminderId))
				{
					reminderUrl = reminderUrl + "Id=" + ReminderId.ConvertToBase64() + "&";
				}
				if (!string.IsNullOrEmpty(ContactId))
				{
					reminderUrl = reminderUrl + "ContactId=" + ContactId.ConvertToBase64() + "&";
				}
				if (!string.IsNullOrEmpty(PhoneNumber))
				{
					reminderUrl = reminderUrl + "PhoneNumber=" + PhoneNumber.ConvertToBase64() + "&";
				}
				if (!string.IsNullOrEmpty(JournalItemId))
				{
					reminderUrl = reminderUrl + "JournalItemId=" + JournalItemId.ConvertToBase64() + "&";
				}

				WebViewUI.Source = reminderUrl + VersionInformation.Instance.ServiceVersionRaw;
			}
			
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		public void OnUnload()
		{
			// ReminderId may still be null here when the reminder was opened without one.
			EventController.Instance.SendCommand("ReminderClose", ReminderId);
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}
	}
}
