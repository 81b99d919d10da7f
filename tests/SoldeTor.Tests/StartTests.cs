using System;
using System.IO;
using System.Linq;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Localization;
using Badges = CALBEREL.SoldeTor.UI.Controls.Badges;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static SoldeTor.Tests.UiApp;
using Settings = CALBEREL.SoldeTor.Settings.Settings;

namespace SoldeTor.Tests
{
	/// <summary>The server stand-in in this process for the start's login; the stored address and credentials go back as they were.</summary>
	public sealed class StartServer : IDisposable
	{
		public global::SoldeTor.StubServer.StubServer Server { get; } = global::SoldeTor.StubServer.StubServer.Start(0, Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
		private readonly (string Url, string User, string Password) stored = (Settings.WebAppUrl, Settings.WebAppCredentialUserName, Settings.WebAppCredentialPassword);

		public void Dispose()
		{
			Server.Dispose();
			Settings.SetWebAppUrl(stored.Url).Wait();
			Settings.SetWebAppCredentialUserName(stored.User).Wait();
			Settings.SetWebAppCredentialPassword(stored.Password).Wait();
		}
	}

	/// <summary>The start as stubs/Device makes it: the launcher started on the booted phone (UiApp), then a person types into the login view and taps Log in.</summary>
	[Collection("UI")]
	public class StartTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public StartTests(UiApp app, StartServer server) { this.server = server; }


		/// <summary>The login view the start shows (after another test, the app comes back from the background without a valid credential).</summary>
		internal static ViewLogin LoginView()
		{
			if (!UiApp.WaitFor(() => TopModal() is ViewLogin, 2000))
				UiTests.Restart(credentialValid: false);
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin), "the start did not show the login view");
			return AndroidHost.Run(() => (ViewLogin)TopModal());
		}

		/// <summary>What stubs/Device does for "type" and "tap": through the element's native view.</summary>
		internal static Android.Views.View Native(Page page, string name) => (Android.Views.View)AndroidHost.Run(() => { var r = Platform.GetRenderer(page.FindByName<VisualElement>(name)); return r.GetType().GetProperty("Control").GetValue(r); });

		internal static void LogIn(string url, string password)
		{
			var login = LoginView();
			AndroidHost.Run(() => ((Android.Widget.EditText)Native(login, "EntryWebAppUrl")).Text = url);
			AndroidHost.Run(() => ((Android.Widget.EditText)Native(login, "EntryWebAppCredentialUserName")).Text = "alice");
			AndroidHost.Run(() => ((Android.Widget.EditText)Native(login, "EntryWebAppCredentialPassword")).Text = password);
			AndroidHost.Run(() => Native(login, "ButtonLogin").PerformClick());
		}

		[Fact]
		public void TheSampleUserLogsInToTheMainViewAndTheServersEventsReachItsTabs()
		{
			LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				// The sample user has new voice messages: the event after the subscription puts the journal's badge up.
				Assert.True(UiApp.WaitFor(() => Badges.Instance.IsBadgeVisible(Tabs.JournalItems), 20000), "no server event reached the tabs");
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public void AWrongPasswordLeavesTheLoginViewWithTheMessageForRefusedCredentials()
		{
			LogIn(server.Server.WebAppUrl, "wrong");

			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin view && view.FindByName<Label>("LabelMessage").Text == Texts.ViewLogin_InfoAuthenticationFailed, 20000), "the login view did not show the refusal");
			Assert.False(App.Authenticated);
		}

		[Fact]
		public void ASecondStartAfterTheLoginGoesToTheMainViewWithoutTypingAgain()
		{
			LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				var first = Application.Current;
				// The process ends and the icon is tapped again: the new App has only the properties Forms saved.
				AndroidHost.Quit();
				AndroidHost.WaitIdle();
				AndroidHost.StartLauncher();
				Assert.True(UiApp.WaitFor(() => Application.Current != first && Application.Current.MainPage is ViewMain, 20000), "the second start did not reach the main view");
			}
			finally
			{
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => TopModal() is ViewLogin, 20000);
			}
		}

		[Fact]
		public async System.Threading.Tasks.Task TheCameraAllowedInThePhonesSettingsScansTheQrCodeIntoTheLoginView()
		{
			AndroidHost.Revoke(Android.Manifest.Permission.Camera);
			var login = LoginView();
			AndroidHost.Run(() => Native(login, "ButtonScan").PerformClick());
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLoginScan), "the scan view was not shown");
			var scan = AndroidHost.Run(() => (ViewLoginScan)TopModal());
			var scanner = AndroidHost.Run(() => scan.FindByName<ZXing.Net.Mobile.Forms.ZXingScannerView>("ZXingScannerView"));
			// The camera is denied: the info text opens the phone's settings of the app, where the person allows it and comes back.
			AndroidHost.Run(() => { var info = scan.FindByName<Label>("ZXingOverlayInfo"); info.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(info); });
			Assert.True(UiApp.WaitFor(() => AndroidHost.PhoneScreen?.Action == Android.Provider.Settings.ActionApplicationDetailsSettings), "the phone's settings did not open");
			AndroidHost.Grant(Android.Manifest.Permission.Camera);
			AndroidHost.Back();
			Assert.True(UiApp.WaitFor(() => scanner.IsScanning), "back in the app, the scanner does not scan");

			// The camera sees the QR code (on its own thread).
			var code = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } }.Write($"<Setup><User>alice</User><Url>{server.Server.WebAppUrl}</Url></Setup>");
			await System.Threading.Tasks.Task.Run(() => scanner.ProcessFrame(new ZXing.RGBLuminanceSource(code.Pixels, code.Width, code.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32)));
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin view && view.FindByName<Entry>("EntryWebAppUrl").Text == server.Server.WebAppUrl && view.FindByName<Entry>("EntryWebAppCredentialUserName").Text == "alice"), "the scanned code did not fill the login view");
		}
	}
}