/*
 * Runs end-to-end jobs against the StartServer fixture's server. A test logs in with
 * StartTests.LogIn, then acts through the tab's web view, the bridge's JavaScript interface, a
 * push, a notification tap or the widget. It then polls the server's store under its Gate lock, or
 * AndroidHost's records, until the effect shows. LoggedIn wraps a job between that login and a
 * logout in finally. TabWebView finds the native web view behind the selected journal tab, and
 * Script sends an xpc link the way page script does. Every wait is UiApp.WaitFor with a timeout,
 * and app objects are touched inside AndroidHost.Run.
 */
using System.Linq;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static SoldeTor.Tests.UiApp;

namespace SoldeTor.Tests
{
	/// <summary>The jobs of the tabs' web views from the start: the launcher's app logs in, a tab loads its page from the server stand-in, and the page's links run through the web view, its client and the bridge; a push and the home-screen widget go through the app's receivers.</summary>
	[Collection("UI")]
	public class JobsTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public JobsTests(UiApp app, StartServer server) { this.server = server; }


		/// <summary>The native web view of the shown tab page (what its renderer made).</summary>
		static Android.Webkit.WebView TabWebView()
		{
			// Only the journal tab counts, and only while it is selected. Any other state ends in
			// null, so WaitFor keeps polling instead of throwing.
			var tab = ((ViewMain)Application.Current.MainPage).Tabs.Cast<ViewMainTabPage>().FirstOrDefault(t => t.Model.IsSelected && t.Model.Id == Tabs.JournalItems);
			// The first child tab's Forms WebView leads to its renderer. The renderer's Control
			// property, read by reflection, holds the Android web view.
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
				// The URL is kept so that, after the trash link runs, the test can show the page
				// did not navigate.
				var page = AndroidHost.Run(() => web.Url);
				// The lazy match takes the first trashjournalitem href after the voicemail entry's
				// text. Group 1 is the whole xpc link with its Base64 query.
				var trash = System.Text.RegularExpressions.Regex.Match(AndroidHost.Run(() => web.PageContent), "Voicemail Carla Conrad.*?href=\"(xpc://trashjournalitem\\?[^\"]+)\"").Groups[1].Value;

				// A person taps the page's link: the web view loads it, and its client hands xpc:// links to the bridge.
				AndroidHost.Run(() => web.LoadUrl(trash));
				Assert.True(UiApp.WaitFor(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().Any(d => d.ButtonTexts.Contains("Delete")), 10000), "the app asked nothing");
				// Tapping Delete on the app's alert is what lets the bridge send the trash
				// request.
				AndroidHost.Run(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().First(d => d.ButtonTexts.Contains("Delete")).Tap("Delete"));

				// J2 is the journal item expected behind that link. The store is read under Gate,
				// the same lock every store read in these tests takes.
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
				// Home sends the app to the background. The push below must arrive while
				// App.Paused is true, so that it becomes a notification.
				AndroidHost.Home();
				Assert.True(UiApp.WaitFor(() => App.Paused, 10000), "the app did not go to the background");
				// Google Play services hands the push to the app's receivers as an ordered broadcast.
				var push = new Android.Content.Intent("com.google.android.c2dm.intent.RECEIVE");
				push.PutExtra("alert", "Bob: hi");
				push.PutExtra("data", "{\"MessageType\":\"IncomingMessage\",\"MessageExtras.Id\":\"C1\"}");
				// The last argument makes the broadcast ordered.
				AndroidHost.SendBroadcast(AndroidHost.Application, push, true);
				Assert.True(UiApp.WaitFor(() => AndroidHost.NotificationManager.Posted.Any(p => p.Notification.Text == "Bob: hi"), 10000), "no notification was posted");

				// The last matching notification's tag and id are exactly what
				// NotificationManager.Tap needs to find it again.
				var (tag, id, _) = AndroidHost.NotificationManager.Posted.Last(p => p.Notification.Text == "Bob: hi");
				AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(id, tag));
				// The property pattern asserts both the view type and that it shows chat C1.
				Assert.True(UiApp.WaitFor(() => AndroidHost.Run(() => NavigationManager.Instance.CurrentView is ViewChat { ChatId: "C1" }), 20000), "the tap did not open the chat");
			}
			finally
			{
				// The app is brought back to the foreground first if the test stopped while it was
				// paused, so the logout and the login view's wait run as in the other tests.
				if (!AndroidHost.IsInForeground) AndroidHost.Resume();
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public void TheWidgetShowsThePresenceButtonsAfterTheLoginAndItsPauseButtonSetsThePresenceOnTheServer()
		{
			var context = Android.App.Application.Context;
			// Returns the RemoteViews last set for WidgetProvider. It can be null before any
			// update, which the null-conditional use below tolerates while polling.
			Android.Widget.RemoteViews Views() => Android.Appwidget.AppWidgetManager.GetInstance(context).ViewsOf(typeof(CALBEREL.SoldeTor.Android.WidgetProvider));
			// The widget on a phone where the app never logged in: its own preferences are empty.
			AndroidHost.Run(() => context.GetSharedPreferences("Widget", Android.Content.FileCreationMode.Private).Edit().Clear().Commit());
			// After the preferences are cleared, Init draws the widget in its never-logged-in
			// state. The visible presence buttons seen later therefore come from the login.
			AndroidHost.Run(() => CALBEREL.SoldeTor.Android.WidgetProvider.Init(context));
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				Assert.True(UiApp.WaitFor(() => AndroidHost.Run(() => Views()?.Root.FindViewById(CALBEREL.SoldeTor.Android.Resource.Id.widgetpresencebuttons).Visibility == Android.Views.ViewStates.Visible), 20000), "the widget shows no presence buttons after the login");

				AndroidHost.Run(() => Views().Tap(CALBEREL.SoldeTor.Android.Resource.Id.widgetpresencepausebutton));
				// State 3 is the presence value this test expects the pause button to produce on
				// the server.
				Assert.True(UiApp.WaitFor(() => { lock (server.Server.Store.Gate) return server.Server.Store.UserByName("alice").Presence.State == 3; }, 20000), "the server's presence is not Pause's");
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		/// <summary>A 1x1 PNG.</summary>
		internal static readonly byte[] Png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		/// <summary>What the web page's script does: it calls the bridge's JavaScript interface with an xpc link and its Base64 payload.</summary>
		static void Script(string command, string payload) => new CALBEREL.SoldeTor.Android.UI.Controls.WebViewJavascriptInterface().callxpc($"xpc://{command}?{System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payload))}");

		/// <summary>Logs the sample user in, runs the job in the main view and logs out.</summary>
		void LoggedIn(System.Action job)
		{
			// Every LoggedIn job starts at the main view with an authenticated app. The logout in
			// finally keeps one job's failure from leaving the next test logged in.
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				job();
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public void AnActiveDeviceChangeWhoseDeviceListFailsStillTellsThePage() => LoggedIn(() =>
		{
			AndroidHost.Run(() => NavigationManager.Instance.SelectTab(Tabs.JournalItems));
			Assert.True(UiApp.WaitFor(() => TabWebView()?.PageContent?.Contains("Journal") == true, 20000), "the journal tab did not load its page");
			// The page announces itself to the bridge as the journal page before the hub event is
			// raised. The test then waits for the hub so that the server's signal can reach the
			// app.
			Script("webviewinitialized", "JournalItems");
			Assert.True(UiApp.WaitFor(() => global::SoldeTor.Utility.Server.ServerCommunicationManagement.Instance.EventHub.IsHubConnected, 20000), "the hub did not connect");
			var web = AndroidHost.Run(TabWebView);
			// Counts scripts evaluated in the web view that call onActiveTelephonyDeviceChanged.
			// The baseline taken next keeps earlier calls from passing the wait.
			int Told() => web.EvaluatedScripts.Count(s => s.Contains("onActiveTelephonyDeviceChanged"));
			var told = Told();
			var alice = server.Server.Store.UserByName("alice");
			// The server fails the device list (a device it can't describe) while it signals the change on the hub.
			lock (server.Server.Store.Gate) alice.Devices.Add(null);
			try
			{
				// The change is signalled while the null device makes the device list fail. The
				// page must still be told of it.
				server.Server.Phone.ActiveDeviceChanged(alice);
				Assert.True(UiApp.WaitFor(() => Told() > told, 20000), "the page was not told of the change");
			}
			finally
			{
				// List.Remove(null) drops the first null entry, the one added above, so later
				// tests see the user's devices as before.
				lock (server.Server.Store.Gate) alice.Devices.Remove(null);
			}
		});

		[Fact]
		public void AnUploadedPictureOpensInTheAttachmentViewWhoseShareSendsItsBytes() => LoggedIn(() =>
		{
			// The add-photo view's send: the Android head writes the file and its upload service sends it to the chat.
			AndroidHost.Run(() => CALBEREL.SoldeTor.Net.DataTransferManager.Instance.Upload("C1", System.Guid.NewGuid().ToString(), Png, "image/png", "a dot"));
			string attachmentId = null;
			// attachmentId is set inside the polling lambda. The loop ends once the last message
			// with that text carries an attachment.
			Assert.True(UiApp.WaitFor(() => { lock (server.Server.Store.Gate) return (attachmentId = server.Server.Store.ChatsOf(server.Server.Store.UserByName("alice")).First(c => c.Id == "C1").Messages.LastOrDefault(m => m.Text == "a dot")?.AttachmentId) != null; }, 20000), "the server got no attachment");

			Script("viewchatattachment", attachmentId);
			ViewChatAttachment view = null;
			// view is captured by the wait. It passes only when the image has a source and a
			// toolbar item exists, since the share action lives in ToolbarItems[0].
			Assert.True(UiApp.WaitFor(() => (view = NavigationManager.Instance.CurrentView as ViewChatAttachment)?.FindByName<Image>("Image").Source != null && view.ToolbarItems.Any(), 20000), "the attachment view shows no picture");
			// Activating the item through IMenuItemController acts like tapping it in the toolbar.
			AndroidHost.Run(() => ((IMenuItemController)view.ToolbarItems[0]).Activate());
			Assert.True(UiApp.WaitFor(() => AndroidHost.Dialogs.OfType<ActionSheetDialog>().Any(), 10000), "no share actions");
			AndroidHost.Run(() => AndroidHost.Dialogs.OfType<ActionSheetDialog>().Last().Tap(CALBEREL.SoldeTor.Localization.Texts.ActionSheet_MoreShareAction_Share));

			// The share goes out as a chooser intent. The intent actually shared is its
			// EXTRA_INTENT extra.
			Android.Content.Intent Shared() => AndroidHost.ExternalIntents.LastOrDefault(i => i.Action == Android.Content.Intent.ActionChooser)?.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent;
			Assert.True(UiApp.WaitFor(() => Shared()?.Type == "image/png", 10000), "nothing was shared");
			// The stream Uri's path must hold the very bytes that were uploaded.
			Assert.Equal(Png, System.IO.File.ReadAllBytes(((Android.Net.Uri)Shared().GetParcelableExtra(Android.Content.Intent.ExtraStream)).Path));
		});

		[Fact]
		public void APhoneBookContactsPictureIsAnsweredFromTheAddressBookUnderItsSourceId() => LoggedIn(() =>
		{
			AndroidHost.Grant(Android.Manifest.Permission.ReadContacts);
			Xamarin.Contacts.AddressBook.Write(new[] { new Xamarin.Contacts.Contact { Id = "7", FirstName = "Paula", LastName = "Phone", Photo = Png } });
			Script("webviewinitialized", "Home");
			// The answer shows up among the javascript events as
			// invoke('$.app.resolvedContactPicture', ...). Its first argument is Base64 JSON whose
			// Id must echo the requested source id and whose Picture must be a data:image URL.
			Script("resolvecontactpicture", "Native-7");

			// The page gets $.app.resolvedContactPicture with the contact's SourceId and its photo.
			Assert.True(UiApp.WaitFor(() => AndroidHost.Events.Any(e => e.Kind == "javascript" && System.Text.RegularExpressions.Regex.Match(e.Text, @"^invoke\('\$\.app\.resolvedContactPicture', '([^']+)'").Groups[1].Value is var b64 && b64.Length > 0
				&& Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(b64))) is var answer && (string)answer["Id"] == "Native-7" && ((string)answer["Picture"]).StartsWith("data:image")), 20000), "the contact's picture was not answered");
		});

		[Fact]
		public void TheMeetingNotificationNamesItsCreatorOrTheUser() => LoggedIn(() =>
		{
			// With a creator, the text names the creator. Without one, the next call expects the
			// localized text for the user's own meeting.
			Script("notification", "{\"Type\":\"SetupMeeting\",\"MeetingCreator\":\"Bob Berger\"}");
			Assert.True(UiApp.WaitFor(() => AndroidHost.NotificationManager.Posted.Any(p => p.Notification.Text == "Bob Berger setup a meeting"), 10000), "no notification names the creator");
			Script("notification", "{\"Type\":\"SetupMeeting\"}");
			Assert.True(UiApp.WaitFor(() => AndroidHost.NotificationManager.Posted.Any(p => p.Notification.Text == CALBEREL.SoldeTor.Localization.Texts.Notification_SetupMeeting_MeetingCreator), 10000), "no notification for the user's own meeting");
		});

		[Fact]
		public void ANewVoicemailInTheJournalIsAnnouncedInTheApp() => LoggedIn(() =>
		{
			// The app announces journal items only from five seconds after its start or resume.
			var started = typeof(App).GetField("AppStartOrResumeTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// AppStartOrResumeTime is read by reflection from the running App. Waiting past six
			// seconds clears the five-second quiet time with a margin. The wait's result is not
			// asserted.
			UiApp.WaitFor(() => System.DateTime.UtcNow - (System.DateTime)started.GetValue(Application.Current) > System.TimeSpan.FromSeconds(6), 10000);
			// Sends a command to the server that adds a voicemail journal item, with its number
			// and text, for the logged-in user.
			server.Server.Execute("journal alice voicemail +49 30 999 Please call back");
			Assert.True(UiApp.WaitFor(() => AndroidHost.NotificationManager.Posted.Any(p => p.Notification.Title == CALBEREL.SoldeTor.Localization.Texts.ViewSettings_PushNotificationsMessageTypeVoicemail && p.Notification.Text == "Please call back"), 10000), "the new voicemail is not announced");
		});

		[Fact]
		public void AnActiveMeetingsChatIsTitledWithTheMeeting() => LoggedIn(() =>
		{
			var alice = server.Server.Store.UserByName("alice");
			var meeting = server.Server.Store.MeetingsOf(alice).First();
			// The meeting's subject as the server gives it with the meeting (its chat's, where it has one).
			var names = new[] { meeting.Subject, server.Server.Store.ChatsOf(alice).FirstOrDefault(c => c.Id == meeting.ChatId)?.Subject };
			Script("viewmeeting", Newtonsoft.Json.JsonConvert.SerializeObject(new { GroupId = "0100", meeting.Id, IsActive = true, meeting.ConferenceDbGuid }));
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChat view && names.Any(n => view.Title == string.Format(CALBEREL.SoldeTor.Localization.Texts.ViewChat_Title_Meeting, n)), 20000), "the meeting's chat is not titled with the meeting");
		});

		[Fact]
		public void ANewChatOpenedOverAChatIsTheOneItsPageUpdates() => LoggedIn(() =>
		{
			// The members page of an open chat starts a new chat: it opens over the first, whose details page it replaces.
			Script("viewchat", "C2");
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChat, 20000), "the chat did not open");
			var first = AndroidHost.Run(() => (ViewChat)NavigationManager.Instance.CurrentView);
			Script("viewchatdetails", "");
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChatDetails, 20000), "the chat's details did not open");
			Script("viewnewchat", "C1");
			// The details page must be gone from the existing views, showing the new chat replaced
			// it rather than stacking above it.
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChat { ChatId: "C1" } && !(NavigationManager.Instance.GetExistingViews<ViewChatDetails>().Any()), 20000), "the new chat did not open");
			var shown = AndroidHost.Run(() => (ViewChat)NavigationManager.Instance.CurrentView);

			// The new chat's page tells the app whether its chat is open: here it is closed.
			Script("updatechatenabled", "false");
			// The closed-chat text must reach the chat that is shown, not the one beneath it,
			// which the next line checks.
			Assert.True(UiApp.WaitFor(() => shown.FindByName<Label>("LabelEditor").Text == CALBEREL.SoldeTor.Localization.Texts.ViewChat_ClosedChat, 20000), "the shown chat was not told");
			Assert.NotEqual(CALBEREL.SoldeTor.Localization.Texts.ViewChat_ClosedChat, AndroidHost.Run(() => first.FindByName<Label>("LabelEditor").Text));
		});

		[Fact]
		public void AServerThatCantBeReachedShowsTheExceptionsMessageInTheLoginView()
		{
			// Port 0 lets the system choose a free port. Stopping the listener leaves nothing
			// listening there, so the login's connection is expected to fail.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			StartTests.LogIn($"https://127.0.0.1:{port}/xphoneconnect/mobile/", "alice-secret");
			// The message must be the localized format filled with the exception's own message,
			// not just any text.
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin view && view.Exception != null && view.FindByName<Label>("LabelMessage").Text == string.Format(CALBEREL.SoldeTor.Localization.Texts.ViewLogin_InfoException, view.Exception.Message), 20000), "the login view does not show the exception's message");
		}
	}
}
