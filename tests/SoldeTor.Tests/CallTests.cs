/*
 * Drives the softphone end to end in one process. Each test first logs the app in against the stub
 * server and brings the line into service through the page's gettelephonydevices link. It then
 * causes calls from either side, through the page's dial link, server commands such as ring and
 * hangup, the Android call notification or native button clicks. Success means both the app's
 * CallService and the server's record of the call reach the expected states. LogOut always runs in
 * finally, so the next test in the shared UI collection starts at the login view with no calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Android.UI.Controls;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.UI.ViewModels;
using CALBEREL.SoldeTor.UI.Views;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static SoldeTor.Tests.UiApp;
using ServerCall = SoldeTor.StubServer.Call;
using ServerPhone = SoldeTor.StubServer.Phone;

namespace SoldeTor.Tests
{
	/// <summary>
	/// The softphone's calls from the start: the launcher's app logs in to the server stand-in, the page asks for the
	/// telephony devices (which brings the softphone into service), and calls run through the hub, the WebClientApi and
	/// the IceLink stand-in.
	/// </summary>
	[Collection("UI")]
	public class CallTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		/// <summary>
		/// The UI collection supplies the UiApp fixture; the stub server is shared by every test of
		/// this class.
		/// </summary>
		public CallTests(UiApp app, StartServer server) { this.server = server; }



		/// <summary>The softphone view, shown in a navigation page over the main view.</summary>
		static ViewSoftphoneCall CallView() => TopModal() is Page top ? All(top).OfType<ViewSoftphoneCall>().FirstOrDefault() : null;

		/// <summary>What the web page's script does: it calls the bridge's JavaScript interface with an xpc link.</summary>
		static void Script(string link) => new WebViewJavascriptInterface().callxpc(link);

		/// <summary>A person taps the softphone view's button with this text (through its native view).</summary>
		static void Tap(string text) => AndroidHost.Run(() =>
		{
			// Goes through the button's Android renderer and its reflected Control property, so
			// the click reaches the native view's listener as a touch would. The call throws if
			// the call view has no button with exactly this text.
			var renderer = Platform.GetRenderer(All(CallView()).OfType<Button>().First(b => b.Text == text));
			((Android.Views.View)renderer.GetType().GetProperty("Control").GetValue(renderer)).PerformClick();
		});

		/// <summary>
		/// The call CallService has selected; the tests read its State, WebRTCState and IsInbound
		/// from it.
		/// </summary>
		static ICall AppCall => CallService.Instance.SelectedCall;

		/// <summary>
		/// The server's one call for the test user, or null when it has none. SingleOrDefault
		/// throws once two calls exist, which is why the consultation test looks its calls up by
		/// number instead.
		/// </summary>
		ServerCall Far => server.Server.Phone.CallsOf(server.Server.Store.UserByName("alice")).SingleOrDefault();

		/// <summary>
		/// Order matters: the login must reach the authenticated main view before the page's link
		/// asks for the telephony devices, and only that request brings the line to LineInService.
		/// </summary>
		void InService()
		{
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
			Script("xpc://gettelephonydevices");
			Assert.True(UiApp.WaitFor(() => CallService.Instance.CurrentState == MultiState.LineInService, 20000), "the softphone did not come into service");
		}

		/// <summary>
		/// Hangs up on the server first and waits for the app to drop its calls, then logs out on
		/// the main thread and waits for the login view. Neither wait is asserted, so cleanup
		/// itself cannot fail a test.
		/// </summary>
		void LogOut()
		{
			server.Server.Execute("hangup all");
			UiApp.WaitFor(() => !CallService.Instance.HasCalls, 10000);
			AndroidHost.Run(App.Logout);
			UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
		}

		/// <summary>The server rings alice (number and name); the phone's notification of the ringing call, with its two actions.</summary>
		(string Tag, int Id, Android.App.Notification Notification) RingWithNotification(string caller)
		{
			// The ring command's argument is the caller's number, optionally followed by a name.
			server.Server.Execute("ring alice " + caller);
			return CallNotification();
		}

		/// <summary>The phone's notification of the ringing call, with its two actions.</summary>
		static (string Tag, int Id, Android.App.Notification Notification) CallNotification()
		{
			// Starts as the default tuple, whose Notification is null, so the condition below
			// stays false until a match is assigned inside the lambda.
			var ringing = default((string Tag, int Id, Android.App.Notification Notification));
			// The newest posted notification with exactly two actions counts as the call
			// notification; the tests tap action 0 to accept.
			Assert.True(UiApp.WaitFor(() => (ringing = AndroidHost.NotificationManager.Posted.LastOrDefault(p => p.Notification.Actions.Count == 2)).Notification != null, 10000), "no call notification");
			return ringing;
		}

		bool Journal(string number, int state)
		{
			// Takes the store's Gate lock because the server mutates the journal on its own
			// threads. The state value is compared exactly as the server records it.
			lock (server.Server.Store.Gate) return server.Server.Store.UserByName("alice").Journal.Any(j => j.Number == number && j.State == state);
		}

		[Fact]
		public void AnOutgoingCallFromThePageConnectsHoldsAndHangsUp()
		{
			InService();
			try
			{
				// The dial link carries the number as Base64 of its UTF-8 bytes.
				Script("xpc://dialsoftphone?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("+49 30 1234567-202")));

				// The offer went to the server, its answer came back (SdpReceived), the media connection and the call connected.
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && AppCall.WebRTCState == WebRTCState.Connected && Far?.RemoteSdp != null, 20000), "the call did not connect");
				// The partner's name comes back from the server for the dialled number.
				Assert.True(UiApp.WaitFor(() => CallView() is ViewSoftphoneCall view && All(view).OfType<Label>().Any(l => l.Text == "Bob Berger"), 10000), "the call view does not show the partner");

				// The same hold button toggles: the first tap holds, the second takes the call
				// back. Each step is checked on both the app and the server.
				Tap(Texts.ViewSoftphone_HoldLabelText);
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.OnHold && Far?.State == ServerPhone.OnHold, 10000), "the call was not held");
				Tap(Texts.ViewSoftphone_HoldLabelText);
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected, 10000), "the call was not taken back");

				Tap(Texts.ViewSoftphone_CallEndingTextInfo);
				// Ending requires all three at once: no calls in the app, the line back in
				// service, and no call left on the server.
				Assert.True(UiApp.WaitFor(() => !CallService.Instance.HasCalls && CallService.Instance.CurrentState == MultiState.LineInService && Far == null, 10000), "the call did not end");
				Assert.True(Journal("+49 30 1234567-202", 81), "the journal has no outgoing call");
			}
			finally
			{
				LogOut();
			}
		}

		[Fact]
		public void AnIncomingCallIsAcceptedFromItsNotificationAndEndedByTheFarSide()
		{
			InService();
			try
			{
				// The caller string gives the number followed by the name the call view must show.
				var ringing = RingWithNotification("+4930123 Bob");

				// Tapping action 0 of the notification accepts the call while the app is running.
				AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(ringing.Id, ringing.Tag, 0));
				Assert.True(UiApp.WaitFor(() => AppCall.IsInbound && AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected, 20000), "the accepted call did not connect");
				Assert.True(UiApp.WaitFor(() => CallView() is ViewSoftphoneCall view && All(view).OfType<Label>().Any(l => l.Text == "Bob"), 10000), "the call view does not show the caller");

				// The far side hangs up, so the app must clear its call without any local action.
				server.Server.Execute("hangup all");
				Assert.True(UiApp.WaitFor(() => !CallService.Instance.HasCalls && CallService.Instance.CurrentState == MultiState.LineInService, 10000), "the call did not end");
				Assert.True(Journal("+4930123", 1), "the journal has no answered call");
			}
			finally
			{
				LogOut();
			}
		}

		[Fact]
		public void AcceptInTheNotificationOfAClosedAppStartsItAndAnswersOnceTheMainViewShows()
		{
			InService();
			try
			{
				var ringing = RingWithNotification("+4930123 Bob");
				// The current Application is kept so the check below can tell that a new instance
				// started.
				var first = Application.Current;
				// Quits the app and waits until the host is idle, so the notification is tapped
				// with the app closed.
				AndroidHost.Quit();
				AndroidHost.WaitIdle();

				AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(ringing.Id, ringing.Tag, 0));
				Assert.True(UiApp.WaitFor(() => Application.Current != first && Application.Current.MainPage is ViewMain, 20000), "the accept action did not start the app");
				// Answering follows once the restarted app shows its main view, as the test name
				// requires.
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected, 20000), "the call was not answered");
			}
			finally
			{
				LogOut();
			}
		}

		[Fact]
		public void ACallRingingBeforeTheSoftphoneComesIntoServiceShowsAsIncomingAndAcceptConnectsIt()
		{
			// After this logout the app's hub is closed while the softphone stays registered on
			// the server.
			InService();
			LogOut();
			try
			{
				// The app is gone (logged out, its hub closed) while its softphone stays open on the server, which rings it.
				server.Server.Execute("ring alice +49 30 1234567-205 Eva");

				// Logged in again, the page asks for the telephony devices: the softphone comes into service and finds the ringing call.
				StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				Script("xpc://gettelephonydevices");
				var ringing = CallNotification();
				// The app's state is Signaling and the server's enum spells it Signalling; both
				// must show the ringing call.
				Assert.True(UiApp.WaitFor(() => AppCall.IsInbound && AppCall.State == MonoState.Signaling && Far?.State == ServerPhone.Signalling, 10000), "the call does not ring in the app");

				AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(ringing.Id, ringing.Tag, 0));
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected, 20000), "the accepted call did not connect");
			}
			finally
			{
				LogOut();
			}
		}

		[Fact]
		public void AConsultationFromTheCallScreenHoldsTheCallAndTheSwapExchangesThem()
		{
			InService();
			try
			{
				Script("xpc://dialsoftphone?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("+49 30 1234567-202")));
				// After this, the next check waits for a label of the form m:ss that is not all
				// zeros. Trim('0', ':') turns 0:00 into an empty string but 0:07 into 7, so the
				// check passes only once the timer has advanced.
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected && CallView() != null, 20000), "the call did not connect");
				// The call's time runs while it is connected.
				Assert.True(UiApp.WaitFor(() => All(CallView()).OfType<Label>().Any(l => System.Text.RegularExpressions.Regex.IsMatch(l.Text ?? string.Empty, @"^\d+:\d\d$") && l.Text.Trim('0', ':') != string.Empty), 10000), "the call time does not run");

				// The typed number's own row, after the search is pressed, starts the consultation.
				Tap(Texts.ViewSoftphone_InquiryLabelText);
				// Captured from inside the wait so the later steps can use the consultation list
				// that the tap opened.
				ListView list = null;
				Assert.True(UiApp.WaitFor(() => (list = TopModal() is Page top ? All(top).OfType<ListView>().FirstOrDefault() : null) != null, 10000), "no consultation list");
				var consultation = (ViewModelConsultation)list.BindingContext;
				// Setting the text and pressing search runs on the main thread, as the search
				// bar's handlers expect.
				AndroidHost.Run(() =>
				{
					var search = All(TopModal()).OfType<SearchBar>().Single();
					search.Text = "+49 40 5555555";
					search.OnSearchButtonPressed();
				});
				// The first item of the first group must turn into the row for the typed number;
				// it is read on the main thread.
				Assert.True(UiApp.WaitFor(() => AndroidHost.Run(() => consultation.Contacts.FirstOrDefault()?.FirstOrDefault()?.IsCustomNumberVisible == true), 10000), "the typed number has no row");
				// Passing group 0, index 0 and that templated cell simulates a tap on the typed
				// number's row.
				AndroidHost.Run(() => list.NotifyRowTapped(0, 0, ((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGroup(0)[0]));

				// Looks calls up by number with FirstOrDefault, because Far's SingleOrDefault
				// would throw while two calls exist.
				ServerCall Of(string number) => server.Server.Phone.CallsOf(server.Server.Store.UserByName("alice")).FirstOrDefault(c => c.Number == number);
				// The consultation must hold the first call, connect the second, and leave exactly
				// one connected call in the app.
				Assert.True(UiApp.WaitFor(() => Of("+49 30 1234567-202")?.State == ServerPhone.OnHold && Of("+49 40 5555555")?.State == ServerPhone.Connected
					&& CallService.Instance.Calls.Count(c => c.State == MonoState.Connected) == 1 && CallView() != null, 20000), "the consultation did not hold the call and connect");

				// The swap button exchanges the held and connected calls on the server.
				Tap(Texts.ViewSoftphone_ToggleLabelText);
				Assert.True(UiApp.WaitFor(() => Of("+49 30 1234567-202")?.State == ServerPhone.Connected && Of("+49 40 5555555")?.State == ServerPhone.OnHold, 10000), "the swap did not exchange the calls");

			}
			finally
			{
				// LogOut hangs up both calls through the server's hangup all.
				LogOut();
			}
		}

		[Fact]
		public void TheCallScreenShowsTheCallersPictureAndRejectsOrAcceptsTheRingingCall()
		{
			InService();
			try
			{
				// Used twice, so the reject and the accept each start from a fresh ringing call.
				void RingAndShow()
				{
					server.Server.Execute("ring alice +49 40 5555555");
					Assert.True(UiApp.WaitFor(() => AppCall.IsInbound && AppCall.State == MonoState.Signaling, 10000), "the call does not ring");
					// The bar over the main view leads back to the call.
					AndroidHost.Run(() =>
					{
						// The bar is the first view with a gesture recognizer that contains the
						// ReceiverWhite.png image. Its first recognizer is tapped directly.
						var bar = All(Application.Current.MainPage).OfType<View>().First(v => v.GestureRecognizers.Count > 0 && All(v).OfType<Image>().Any(i => i.Source is FileImageSource f && f.File == "ReceiverWhite.png"));
						((TapGestureRecognizer)bar.GestureRecognizers[0]).SendTapped(bar);
					});
					// The caller's picture shows as a stream-backed image, unlike the file images
					// used elsewhere in the view.
					Assert.True(UiApp.WaitFor(() => CallView() is ViewSoftphoneCall view && All(view).OfType<Image>().Any(i => i.Source is StreamImageSource), 10000), "the call view does not show the caller's picture");
				}

				RingAndShow();
				Tap(Texts.ViewSoftphone_RejectedCallInfo);
				// A rejected call must leave no call on the server and none in the app before the
				// second ring.
				Assert.True(UiApp.WaitFor(() => Far == null && !CallService.Instance.HasCalls, 10000), "the call was not rejected");
				Assert.True(Journal("+49 40 5555555", 2), "the rejected call is not in the journal");

				// A second ring on the same number, this time accepted from the call screen.
				RingAndShow();
				Tap(Texts.ViewSoftphone_CallAcceptingTextInfo);
				Assert.True(UiApp.WaitFor(() => AppCall.State == MonoState.Connected && Far?.State == ServerPhone.Connected, 20000), "the accepted call did not connect");
			}
			finally
			{
				LogOut();
			}
		}
	}
}
