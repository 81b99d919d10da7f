/*
 * Drives the app's Android entry points through AndroidHost and checks what they change in the
 * app's shared state. The launcher must end in MainActivity with a navigation root. A send intent
 * must fill App.OpenedWithSharedFile, and a shortcut intent must pick a tab. The bridge's
 * getcontact command reads the phone's address book, and the clipboard's image check is tested.
 * AndroidChatTests logs in against the StartServer fixture's server, takes a photo through the
 * camera intent and polls the server's store for the attachment. Work on app objects runs inside
 * AndroidHost.Run, and later outcomes are polled with UiApp.WaitFor.
 */
using System.Linq;
using Android.Content;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Android;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>The Android head (014) on the phone stand-in: launcher, MainActivity's start, share-in and shortcuts.</summary>
	[Collection("UI")]
	public class AndroidTests
	{
		/// <summary>
		/// The body ignores the UiApp argument; asking for it makes xUnit supply the UI
		/// collection's shared fixture before any test here runs.
		/// </summary>
		public AndroidTests(UiApp app) { }

		[Fact]
		public void TheLauncherStartsMainActivityWhichShowsTheConnectView()
		{
			// SplashActivity must have handed over and then been destroyed. The absent activity
			// plus the activity-destroyed event show it is gone, not merely covered.
			Assert.True(UiApp.WaitFor(() => AndroidHost.CurrentActivity is MainActivity), "MainActivity was not started");
			Assert.DoesNotContain(AndroidHost.Activities, a => a is SplashActivity);
			Assert.Contains(AndroidHost.Events, e => e.Kind == "activity-destroyed" && e.Text == nameof(SplashActivity));
			AndroidHost.Run(() =>
			{
				// MainPage is read on the UI thread. Either root view passes, and a failure
				// message names the actual root type.
				var root = Assert.IsType<NavigationPage>(Application.Current.MainPage).RootPage;
				Assert.True(root is ViewConnect || root is ViewLogin, root?.GetType().Name);
			});
		}

		[Fact]
		public void ASharedImageIsHandedToTheApp()
		{
			var intent = new Intent(Intent.ActionSend).SetType("image/png");
			// The shared content travels in ClipData. The wait below matches that exact Uri, so a
			// shared file left in the static App state by another test cannot pass it.
			intent.ClipData = ClipData.NewUri(null, "image", Android.Net.Uri.Parse("content://media/external/images/7"));
			AndroidHost.Deliver(intent);

			Assert.True(UiApp.WaitFor(() => App.OpenedWithSharedFile?.Path == "content://media/external/images/7"), "the shared image was not taken");
			Assert.Equal(SharedFileTypes.Image, App.OpenedWithSharedFile.Type);
		}

		[Fact]
		public void AHomeScreenShortcutSelectsItsTab()
		{
			// The check accepts either the recorded initial tab or the tab already selected, so it
			// passes whether or not the main view existed when the intent arrived.
			AndroidHost.Deliver(new Intent(Intent.ActionView).AddCategory(Xamarin.Forms.Shortcut.ShortcutChats));

			Assert.True(UiApp.WaitFor(() => App.InitialTab == Tabs.Chats || NavigationManager.Instance.CurrentTab == Tabs.Chats), "the chats tab was not selected");
		}

		[Fact]
		public void ThePagesGetContactReadsTheContactFromThePhonesAddressBook()
		{
			// The person has added a contact in the phone's contacts app.
			Xamarin.Contacts.AddressBook.Write(new[] { new Xamarin.Contacts.Contact { Id = "7", DisplayName = "Dora Diehl", FirstName = "Dora", LastName = "Diehl", Phones = { new Xamarin.Contacts.Phone { Number = "+49301234567", Type = Xamarin.Contacts.PhoneType.Work } }, Emails = { new Xamarin.Contacts.Email { Address = "dora@example.com", Type = Xamarin.Contacts.EmailType.Work } } } });
			// The answer comes through the bridge's callback, so it is polled rather than
			// returned. The Base64 payload is the UTF-8 text naming the contact written above with
			// Id 7.
			string answer = null;
			AndroidHost.Run(() => CALBEREL.SoldeTor.Net.JSBridge.Instance.Execute(new System.Uri("xpc://getcontact?" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Contacts-7"))), a => answer = a, null));

			Assert.True(UiApp.WaitFor(() => answer != null, 10000), "the bridge gave no answer");
			Assert.Contains("Dora Diehl", answer);
			Assert.Contains("+49301234567", answer);
			Assert.Contains("dora@example.com", answer);
		}

		[Fact]
		public void TheClipboardHoldsAnImageOnlyWhenItsUriDecodesAsOne()
		{
			// Both files share one random base name. One holds plain text, the other the PNG bytes
			// from JobsTests.Png, so only their content decides the result.
			var text = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".txt");
			var picture = System.IO.Path.ChangeExtension(text, ".png");
			System.IO.File.WriteAllText(text, "not a picture");
			System.IO.File.WriteAllBytes(picture, JobsTests.Png);
			var manager = (ClipboardManager)AndroidHost.Application.GetSystemService(Context.ClipboardService);

			// Another app has copied a file that opens but is no picture: the chat's paste offers no image.
			AndroidHost.Run(() => manager.PrimaryClip = ClipData.NewUri(null, string.Empty, Android.Net.Uri.FromFile(new Java.IO.File(text))));
			// A false here means the clipboard check reads the file's content. A Uri that merely
			// opens does not count as an image.
			Assert.False(AndroidHost.Run(() => Clipboard.Instance.HasImages));
			AndroidHost.Run(() => manager.PrimaryClip = ClipData.NewUri(null, string.Empty, Android.Net.Uri.FromFile(new Java.IO.File(picture))));
			Assert.True(AndroidHost.Run(() => Clipboard.Instance.HasImages));
		}
	}

	/// <summary>The Android head's jobs after the login: a chat's photo taken with the phone's camera.</summary>
	[Collection("UI")]
	public class AndroidChatTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public AndroidChatTests(UiApp app, StartServer server) { this.server = server; }

		/// <summary>
		/// Raises touch down then up on the UI thread, which the gesture view takes as one tap.
		/// </summary>
		static void Touch(MR.Gestures.ContentView view) => AndroidHost.Run(() => { view.OnTouchDown(Point.Zero); view.OnTouchUp(Point.Zero); });

		[Fact]
		public void APhotoTakenWithThePhonesCameraIsSentIntoTheChat()
		{
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			try
			{
				Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");
				// Opens chat C1 as a page link would, with the Base64 chat id as payload and no
				// answer callback.
				AndroidHost.Run(() => CALBEREL.SoldeTor.Net.JSBridge.Instance.Execute(new System.Uri("xpc://viewchat?" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("C1"))), null, null));
				Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChat, 20000), "the chat did not open");
				Touch(AndroidHost.Run(() => ((ViewChat)NavigationManager.Instance.CurrentView).FindByName<MR.Gestures.ContentView>("ContentViewAttachment")));
				// The attachment sheet is recognised by its localized take-photo button, so the
				// test does not depend on the dialog's position in the list.
				Assert.True(UiApp.WaitFor(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().Any(d => d.ButtonTexts.Contains(CALBEREL.SoldeTor.Localization.Texts.ActionSheet_Attachment_PhotoVideoTake))), "no attachment sheet");
				AndroidHost.Run(() => AndroidHost.Dialogs.OfType<Android.App.AlertDialog>().Last().Tap(CALBEREL.SoldeTor.Localization.Texts.ActionSheet_Attachment_PhotoVideoTake));

				// The phone's camera app writes the picture to the output the app asked for.
				Assert.True(UiApp.WaitFor(() => AndroidHost.PhoneScreen?.Action == Android.Provider.MediaStore.ActionImageCapture, 10000), "the camera did not open");
				// The photo is written to the Uri the app put in EXTRA_OUTPUT, as a camera app
				// would. Only then does the screen close with Result.Ok, so the app finds the file
				// filled.
				using var bitmap = new SkiaSharp.SKBitmap(8, 8);
				var photo = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
				using (var output = AndroidHost.ContentResolver.OpenOutputStream((Android.Net.Uri)AndroidHost.PhoneScreen.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput))) output.Write(photo);
				AndroidHost.ClosePhoneScreen(Android.App.Result.Ok, null);
				Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewChatAttachmentAddPhotoVideo, 10000), "the taken photo was not shown to send");
				var send = AndroidHost.Run(() => ((Page)NavigationManager.Instance.CurrentView).FindByName<MR.Gestures.ContentView>("ContentViewSend"));

				// Send takes the photo once the view has read it; the person taps until it goes.
				Assert.True(UiApp.WaitFor(() => { Touch(send); lock (server.Server.Store.Gate) return server.Server.Store.Data.Attachments.Values.Any(a => a.Data == System.Convert.ToBase64String(photo)); }, 20000), "the server got no such attachment");
			}
			finally
			{
				// Logout runs in finally, so a failed assertion still returns the app to the login
				// view for the next test. That final wait is not asserted.
				AndroidHost.Run(App.Logout);
				UiApp.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ViewLogin, 20000);
			}
		}
	}
}
