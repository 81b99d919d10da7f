/*
 * Shows a members list in a web view. Its URL names the view type and tab, and the page title
 * depends on them too. While shown, it listens for UpdateMembers messages from the JS bridge,
 * which overwrite ContactIds and Subject. On unload it drops that subscription and sends
 * MembersClose.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewMembers : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWebView
	{
		#region membres

		private List<WebViewUI> webViews;

		#endregion

		#region proprietes

		public string[] ContactIds { get; set; }
		public ViewMembersStates State { get; set; }
		public string Subject { get; set; }
		public Tabs Tab { get; set; }
		public ViewTypes ViewType { get; set; }

		public List<WebViewUI> WebViews { get { return webViews ?? (webViews = new List<WebViewUI> { WebViewUI }); } }

		#endregion

		public ViewMembers()
		{
			InitializeComponent();
			webViews = null;

			ContactIds = null;
			State = ViewMembersStates.Members;
			Subject = null;
			Tab = Tabs.Unknown;
			ViewType = ViewTypes.Unknown;
		}

		public void OnShown()
		{
            // Only the Main view type picks a tab-specific title: Chats gets the chats title, and
            // any other tab gets the meetings title. Every other view type uses the generic title.
            Title = ViewType == ViewTypes.Main
                ? Tab == Tabs.Chats ? Texts.ViewMembers_Title_Chats : Texts.ViewMembers_Title_Meetings
                : Texts.ViewMembers_Title;

			// The tuple holds the contact ids first and the subject second. This subscription is
			// made on each OnShown, and OnUnload is where it is removed.
			MessagingCenter.Subscribe<IJSBridge, (string[], string)>(this, "UpdateMembers", (sender, args) =>
			{
				ContactIds = args.Item1;
				Subject = args.Item2;
			});

			SetConnectionState(NavigationManager.Instance.ConnectionState);
            
			// Both enums are written by their names, so ViewType Main with tab Chats gives
			// "Members?Main&Chats&<version>".
			WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Members?" + ViewType + "&" + Tab + "&" + VersionInformation.Instance.ServiceVersionRaw;
		}

		public void OnUnload()
		{
			// Any exception from unsubscribing is swallowed, so MembersClose is still sent.
			try
			{
				MessagingCenter.Unsubscribe<IJSBridge, (string[], string)>(this, "UpdateMembers");
			}
			catch
			{ }

			EventController.Instance.SendCommand("MembersClose");
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}
	}
}
