using System.Linq;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>The jobs of the tabs' web views from the start: the launcher's app logs in, a tab loads its page from the server stand-in, and the page's links run through the web view, its client and the bridge; a push and the home-screen widget go through the app's receivers.</summary>
	[Collection("UI")]
	public class JobsTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public JobsTests(UiApp app, StartServer server) { this.server = server; }

		static Page TopModal() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

		/// <summary>The native web view of the shown tab page (what its renderer made).</summary>
		static Android.Webkit.WebView TabWebView()
		{
			var tab = ((ViewMain)Application.Current.MainPage).Tabs.Cast<ViewMainTabPage>().FirstOrDefault(t => t.Model.IsSelected && t.Model.Id == Tabs.JournalItems);
			var renderer = tab == null ? null : Platform.GetRenderer(tab.ChildTabs[0].WebView);
			return (Android.Webkit.WebView)renderer?.GetType().GetProperty("Control").GetValue(renderer);
		}

		[Fact]
		public void TheJournalTabsPageTrashesAnItemThroughTheBridgeAfterTheAlert()
		{
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				AndroidHost.Run(() => NavigationManager.Instance.SelectTab(Tabs.JournalItems));
				Assert.True(UiApp.WaitFor(() => TabWebView()?.PageContent?.Contains("Carla Conrad") == true, 20000), "the journal tab did not load its page");
				var web = AndroidHost.Run(TabWebView);
				var page = AndroidHost.Run(() => web.Url);
				var trash = System.Text.RegularExpressions.Regex.Match(AndroidHost.Run(() => web.PageContent), "Voicemail Carla Conrad.*?href=\"(xpc://trashjournalitem\\?[^\"]+)\"").Groups[1].Value;

				// A person taps the page's link: the web view loads it, and its client hands xpc:// links to the bridge.
				AndroidHost.Run(() => web.LoadUrl(trash));
				Assert.True(UiApp.WaitFor(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().Any(d => d.ButtonTexts.Contains("Delete")), 10000), "the app asked nothing");
				AndroidHost.Run(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().First(d => d.ButtonTexts.Contains("Delete")).Tap("Delete"));

				Assert.True(UiApp.WaitFor(() => { lock (server.Server.Store.Gate) return !server.Server.Store.UserByName("alice").Journal.Any(j => j.Id == "J2"); }, 20000), "the server still holds the item");
				// The bridge's link answered with No Content leaves the page where it was.
				Assert.Equal(page, AndroidHost.Run(() => web.Url));
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public void AChatPushInTheBackgroundPostsANotificationWhoseTapOpensThatChat()
		{
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				AndroidHost.Home();
				Assert.True(UiApp.WaitFor(() => App.Paused, 10000), "the app did not go to the background");
				// Google Play services hands the push to the app's receivers as an ordered broadcast.
				var push = new Android.Content.Intent("com.google.android.c2dm.intent.RECEIVE");
				push.PutExtra("alert", "Bob: hi");
				push.PutExtra("data", "{\"MessageType\":\"IncomingMessage\",\"MessageExtras.Id\":\"C1\"}");
				AndroidHost.SendBroadcast(AndroidHost.Application, push, true);
				Assert.True(UiApp.WaitFor(() => AndroidHost.NotificationManager.Posted.Any(p => p.Notification.Text == "Bob: hi"), 10000), "no notification was posted");

				var (tag, id, _) = AndroidHost.NotificationManager.Posted.Last(p => p.Notification.Text == "Bob: hi");
				AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(id, tag));
				Assert.True(UiApp.WaitFor(() => AndroidHost.Run(() => NavigationManager.Instance.CurrentView is ViewChat { ChatId: "C1" }), 20000), "the tap did not open the chat");
			}
			finally
			{
				if (!AndroidHost.IsInForeground) AndroidHost.Resume();
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public void TheWidgetShowsThePresenceButtonsAfterTheLoginAndItsPauseButtonSetsThePresenceOnTheServer()
		{
			var context = Android.App.Application.Context;
			Android.Widget.RemoteViews Views() => Android.Appwidget.AppWidgetManager.GetInstance(context).ViewsOf(typeof(CALBEREL.SoldeTor.Android.WidgetProvider));
			// The widget on a phone where the app never logged in: its own preferences are empty.
			AndroidHost.Run(() => context.GetSharedPreferences("Widget", Android.Content.FileCreationMode.Private).Edit().Clear().Commit());
			AndroidHost.Run(() => CALBEREL.SoldeTor.Android.WidgetProvider.Init(context));
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				Assert.True(UiApp.WaitFor(() => AndroidHost.Run(() => Views()?.Root.FindViewById(CALBEREL.SoldeTor.Android.Resource.Id.widgetpresencebuttons).Visibility == Android.Views.ViewStates.Visible), 20000), "the widget shows no presence buttons after the login");

				AndroidHost.Run(() => Views().Tap(CALBEREL.SoldeTor.Android.Resource.Id.widgetpresencepausebutton));
				Assert.True(UiApp.WaitFor(() => { lock (server.Server.Store.Gate) return server.Server.Store.UserByName("alice").Presence.State == 3; }, 20000), "the server's presence is not Pause's");
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}
	}
}
