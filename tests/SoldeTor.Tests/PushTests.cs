/*
 * Exercises the Android app's push behaviour end to end against the stub server. One test checks
 * that the Firebase token is subscribed on login and removed on logout. Another counts
 * MessagingCenter messages to confirm push is requested once per login, not per resume. The last
 * walks the call-announcement info view and its permissions, then delivers simulated push
 * broadcasts and phone ringing states and reads the caller dialog. Permissions, settings and host
 * flags changed by a test are set back afterwards for the tests that follow.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xunit;
using static SoldeTor.Tests.UiApp;
using Manifest = Android.Manifest;
using Settings = CALBEREL.SoldeTor.Settings.Settings;

namespace SoldeTor.Tests
{
	/// <summary>The Android head's push jobs from the start: the token's registration after the login and its removal at logout, and caller identification for an ordinary call.</summary>
	[Collection("UI")]
	public class PushTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public PushTests(UiApp app, StartServer server) { this.server = server; }



		/// <summary>
		/// Locks the store's Gate because the server thread updates the subscriptions.
		/// </summary>
		bool Subscribed(string token) { lock (server.Server.Store.Gate) return server.Server.Store.UserByName("alice").PushSubscriptions.ContainsKey(token); }

		/// <summary>
		/// Unlike the call tests, this logout hangs up nothing, since these tests place no
		/// softphone calls.
		/// </summary>
		static void LogOut()
		{
			AndroidHost.Run(App.Logout);
			UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
		}

		[Fact]
		public void TheLoginRegistersTheFirebaseTokenWithTheServerAndTheLogoutRemovesIt()
		{
			// A phone where the person allows the app's notifications.
			AndroidHost.Grant(Manifest.Permission.PostNotifications);
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				// The token may be null until Firebase delivers it, so it is checked before the
				// server lookup.
				Assert.True(UiApp.WaitFor(() => Firebase.Messaging.FirebaseMessaging.Token != null && Subscribed(Firebase.Messaging.FirebaseMessaging.Token), 20000), "the server holds no subscription of the phone's token");
			}
			finally
			{
				LogOut();
			}
			// Checked after logout, outside the try, so the finally has already returned the app
			// to the login view.
			Assert.True(UiApp.WaitFor(() => !Subscribed(Firebase.Messaging.FirebaseMessaging.Token), 20000), "the logout left the subscription on the server");
			AndroidHost.Revoke(Manifest.Permission.PostNotifications);
		}

		[Fact]
		public void TheLoginAsksForPushOnceAndAReturnToTheAppDoesNotAskAgain()
		{
			// The counters are incremented by MessagingCenter callbacks and read inside the waits.
			int asked = 0, shown = 0;
			// A dedicated subscriber object, so the finally block removes exactly these two
			// subscriptions.
			var listener = new object();
			AndroidHost.Run(() =>
			{
				MessagingCenter.Subscribe<App>(listener, "RegisterForRemoteNotifications", _ => asked++);
				MessagingCenter.Subscribe<App>(listener, "MainPageDisplayed", _ => shown++);
			});
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				// One login must send each message exactly once.
				Assert.True(UiApp.WaitFor(() => shown == 1 && asked == 1, 20000), "the login did not ask for push");
				// Home and back: the app authenticates and subscribes again and shows its main view.
				AndroidHost.Home();
				Assert.True(UiApp.WaitFor(() => App.Paused, 10000), "the app did not go to the background");
				AndroidHost.Resume();
				// Returning from the background shows the main view a second time.
				Assert.True(UiApp.WaitFor(() => shown == 2, 20000), "the return did not subscribe again");
				// Read on the main thread; push must not have been requested again on return.
				Assert.Equal(1, AndroidHost.Run(() => asked));
			}
			finally
			{
				// Unsubscribes so later tests do not run these counters.
				AndroidHost.Run(() => { MessagingCenter.Unsubscribe<App>(listener, "RegisterForRemoteNotifications"); MessagingCenter.Unsubscribe<App>(listener, "MainPageDisplayed"); });
				LogOut();
			}
		}

		[Fact]
		public void AfterTheInfoViewsPermissionsAnOrdinaryCallFromAnAnnouncedNumberShowsTheCaller()
		{
			// A phone whose person has not yet seen the info nor granted the phone's permissions.
			AndroidHost.Revoke(Manifest.Permission.ReadPhoneState);
			AndroidHost.Revoke(Manifest.Permission.ReadCallLog);
			// Clearing the hide flag makes the login show the call-announcement info view.
			AndroidHost.Run(() => Settings.HideInfoCallAnnouoncement = false);
			// Ringing and idle phone states are simulated through this manager.
			var telephony = (Android.Telephony.TelephonyManager)AndroidHost.GetSystemService(Android.Content.Context.TelephonyService);
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => TopModal() is ViewInfoCallAnnouncement, 20000), "the login did not show the call-announcement info");
				// Clicks the OK button through IButtonController, as the button's own click would.
				AndroidHost.Run(() => ((IButtonController)All(TopModal()).OfType<Button>().First(b => b.Text == Texts.ViewInfoCallAnnouncement_OK)).SendClicked());
				Assert.True(UiApp.WaitFor(() => !(TopModal() is ViewInfoCallAnnouncement) && AndroidHost.CheckPermission(Manifest.Permission.ReadPhoneState) == Android.Content.PM.Permission.Granted, 10000), "the info view did not get the phone's permissions");
				// The app opens the phone's display-over-other-apps settings, where the person allows it and goes back.
				Assert.True(UiApp.WaitFor(() => AndroidHost.PhoneScreen?.Action == Android.Provider.Settings.ActionManageOverlayPermission, 10000), "the app did not open the overlay settings");
				// Simulates the person granting the overlay permission, then closes the settings
				// screen as a back press would.
				AndroidHost.CanDrawOverlays = true;
				AndroidHost.ClosePhoneScreen(Android.App.Result.Canceled, null);

				// A caller is shown when an open dialog's title text equals the full name.
				bool Shows(string caller) => AndroidHost.Dialogs.Any(d => d.IsShowing && d.FindViewById<Android.Widget.TextView>(CALBEREL.SoldeTor.Android.Resource.Id.title)?.Text == caller);
				void AnnounceAndRing(string firstName, string name, string number)
				{
					var push = new Android.Content.Intent("com.google.android.c2dm.intent.RECEIVE");
					// The announcement is a JSON string nested inside the data JSON, so its quotes
					// are escaped once for that nesting and again for the C# literal.
					push.PutExtra("data", "{\"MessageType\":\"ConsolidatedCallAnnouncement\",\"MessageExtras.CallAnnouncement\":\"{\\\"CallType\\\":64,\\\"Company\\\":\\\"Conrad GmbH\\\",\\\"FirstName\\\":\\\"" + firstName + "\\\",\\\"Name\\\":\\\"" + name + "\\\"}\",\"MessageExtras.CallAnnouncement.PhoneNumbers\":\"" + number + "\"}");
					push.PutExtra("incoming_number", number);
					AndroidHost.SendBroadcast(AndroidHost.Application, push, true);
					// Waiting until idle lets the receiver store the announcement before the phone
					// starts ringing.
					AndroidHost.WaitIdle();
					telephony.SetCallState(Android.Telephony.CallState.Ringing, number);
				}

				AnnounceAndRing("Carla", "Conrad", "4930555123");
				Assert.True(UiApp.WaitFor(() => Shows("Carla Conrad"), 10000), "the ringing call did not show the caller");
				// Returning to idle ends the first ring before the next announcement.
				telephony.SetCallState(Android.Telephony.CallState.Idle, null);

				// A later announcement replaces the earlier caller's callback: its ring shows one dialog, that caller's.
				AnnounceAndRing("Dora", "Diehl", "4930555124");
				Assert.True(UiApp.WaitFor(() => Shows("Dora Diehl"), 10000), "the second ringing call did not show its caller");
				// Lets any late dialog for the earlier caller appear before checking that none
				// did.
				AndroidHost.WaitIdle();
				Assert.False(AndroidHost.Run(() => Shows("Carla Conrad")), "the earlier announced caller showed too");
			}
			finally
			{
				// Cleanup resets the call state and the overlay flag even when an assertion
				// failed.
				telephony.SetCallState(Android.Telephony.CallState.Idle, null);
				AndroidHost.CanDrawOverlays = false;
				LogOut();
			}
		}
	}
}
