/*
 * Runs the app's server stack against the stub server in this process, wired as the app's start
 * would wire it, and shares it across the Server collection as one fixture. The ServerApp
 * constructor boots the Android host first, remembers the stored settings and
 * ServerCommunicationManagement instance, starts the stub server and points the app's settings at
 * it. Dispose stops the event traffic, then restores both, so tests outside the collection see
 * what they found. Tests log in through Authenticate, then check the hub, token resolution,
 * forwarding and commands end to end. Cross-thread reads of the server's store take its Gate lock.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.GUI.Framework;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Settings;
using SoldeTor.Utility.Server;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>
	/// The server stand-in on a free loopback port in this process, and the app's start wiring: the platform's
	/// main thread with Xamarin.Forms, the HTTP factory, the stored web-app address and credentials, and the
	/// server communication as InitializeHelper sets it up.
	/// </summary>
	public sealed class ServerApp : IDisposable
	{
		public global::SoldeTor.StubServer.StubServer Server { get; }
		public RecordingLog Log { get; } = new RecordingLog();
		/// <summary>
		/// The address and credentials stored before this fixture changed them; Dispose writes them
		/// back.
		/// </summary>
		private readonly (string Url, string User, string Password) stored;
		/// <summary>
		/// The instance present when the fixture starts, possibly null; it is put back only if
		/// there was one.
		/// </summary>
		private readonly ServerCommunicationManagement found = ServerCommunicationManagement.Instance;

		public ServerApp()
		{
			// Must come first, because Settings keep their values in the running application's
			// properties.
			BootPhone();
			stored = (Settings.WebAppUrl, Settings.WebAppCredentialUserName, Settings.WebAppCredentialPassword);
			// Port 0 lets the stub server take a free loopback port; its data comes from the
			// sample file next to the test binaries.
			Server = global::SoldeTor.StubServer.StubServer.Start(0, Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
			// What MainActivity.OnCreate sets before the app starts, where the launcher has not run in this process.
			HttpClientFactory.Instance ??= new HttpClientFactory();
			// The ??= assignments fill in only what nothing has set yet, so an app already started
			// by another test keeps its objects.
			AuthManager.Instance.RestClient ??= new RestClient();
			CALBEREL.SoldeTor.Environment.VersionInformation.Instance ??= new PhoneVersion();
			CALBEREL.SoldeTor.Environment.Globalization.Instance ??= new PhoneCulture();
			// Each setting write is awaited before AuthManager and EventController are initialised
			// from the stored values.
			Settings.SetWebAppUrl(Server.WebAppUrl).Wait();
			Settings.SetWebAppCredentialUserName("alice").Wait();
			Settings.SetWebAppCredentialPassword("alice-secret").Wait();
			// As the login view does when the server changed.
			AuthManager.Instance.Init();
			EventController.Instance.Init();
			CALBEREL.SoldeTor.Environment.Core.HttpClientHandlerFactory.Instance ??= new CALBEREL.SoldeTor.Environment.Core.HttpClientHandlerFactory(Log);
			// At a real start InitializeHelper comes first; an earlier test may have made the anonymous instance.
			typeof(ServerCommunicationManagement).GetProperty(nameof(ServerCommunicationManagement.Instance)).SetValue(null, null);
			ServerCommunicationManagement.Init(new UserCredentialStorageHelper(Log), Settings.DeviceGuid, Log, StorageManagement.Instance, CALBEREL.SoldeTor.Environment.VersionInformation.Instance);
			// Running is set to true, as on a real start.
			App.Running = true;
		}

		/// <summary>
		/// The phone's main thread with Xamarin.Forms and a running application with a page (Settings keep values in
		/// the application's properties, server events go to the pages), unless a test already started the app.
		/// </summary>
		public static void BootPhone()
		{
			// Each boot gets its own temporary data directory, named from a new Guid in N format.
			AndroidHost.Boot(typeof(App).Assembly, Path.Combine(Path.GetTempPath(), "soldetor-srv-" + Guid.NewGuid().ToString("N")));
			AndroidHost.Run(() =>
			{
				Xamarin.Forms.Forms.Init(AndroidHost.Application, null);
				// An Application with an empty page is created only when no test has started the
				// app already.
				Xamarin.Forms.Application.Current ??= new Xamarin.Forms.Application { MainPage = new Xamarin.Forms.ContentPage() };
			});
		}

		/// <summary>Logs in through AuthManager, as the connect view does.</summary>
		public Task<AuthenticateResponse> Authenticate()
		{
			// Continuations run asynchronously, so awaiting code never runs on AuthManager's
			// callback thread. TrySet ignores any callback after the first, and after 20 seconds
			// the returned task fails with a TimeoutException.
			var done = new TaskCompletionSource<AuthenticateResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
			AuthManager.Instance.Authenticate(r => done.TrySetResult(r), e => done.TrySetException(e));
			return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
		}

		public void Dispose()
		{
			// Event requests stop before the communication manager and the server, so nothing
			// polls a disposed server.
			EventController.Instance.StopWaitingForEvents();
			EventController.Instance.CancelAllRequests();
			ServerCommunicationManagement.Instance.Stop();
			Server.Dispose();
			// Other tests expect the stored address and credentials they found.
			Settings.SetWebAppUrl(stored.Url).Wait();
			Settings.SetWebAppCredentialUserName(stored.User).Wait();
			Settings.SetWebAppCredentialPassword(stored.Password).Wait();
			AuthManager.Instance.Init();
			EventController.Instance.Init();
			// The app's start made its instance once, and the avatar service keeps its client.
			if (found != null) typeof(ServerCommunicationManagement).GetProperty(nameof(ServerCommunicationManagement.Instance)).SetValue(null, found);
		}

		sealed class PhoneVersion : CALBEREL.SoldeTor.Environment.VersionInformation
		{
			/// <summary>
			/// Fixed values, so version-dependent code behaves the same on every machine.
			/// </summary>
			public override int Build => 1000000;
			public override string Device => "stand-in phone";
			public override string Version => "1.0.0";
			public override int VersionSdk => 33;
			public override int VersionSdkPie => 28;
			public override int VersionSdkTiramisu => 33;
		}

		sealed class PhoneCulture : CALBEREL.SoldeTor.Environment.Globalization
		{
			/// <summary>
			/// Always reports the default UI culture, whatever the machine's culture is.
			/// </summary>
			public override System.Globalization.CultureInfo CurrentUICulture => DefaultUICulture;
		}

		/// <summary>
		/// Records every log call as one string in a thread-safe queue. Tests search it for exact
		/// lines or attach the whole content to failure messages.
		/// </summary>
		public sealed class RecordingLog : ILogWithLevel
		{
			public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
			public event Action Changed;
			/// <summary>
			/// The description delegate runs immediately, so the stored text reflects the moment of
			/// logging.
			/// </summary>
			public void Write(Func<string> description) => Lines.Enqueue(description());
			public void Write(Func<string> description, Exception exception) => Lines.Enqueue(description() + " " + exception);
			/// <summary>
			/// The tag and message are joined with one space, so an Info with the tag Pong and an
			/// empty message is stored as "Pong ", the exact line the hub test looks for.
			/// </summary>
			public void Info(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0) => Lines.Enqueue(tag + " " + message);
			public void Info2(string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") => Lines.Enqueue(message);
			public void Warn(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0) => Lines.Enqueue(tag + " " + message);
			public void Warn2(string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") => Lines.Enqueue(message);
			public void Error(string tag, Exception ex, string message = "", string callerMemberName = "", int callerLineNumber = 0) => Lines.Enqueue(tag + " " + ex);
			public void Error2(Exception ex, string message = "", string callerMemberName = "", int callerLineNumber = 0, string filePath = "") => Lines.Enqueue(message + " " + ex);
			public string GetContent() => string.Join("\n", Lines);
			public void AddLogEntry(string logEntry) => Lines.Enqueue(logEntry);
			public string GetLogEntries() => GetContent();
			public void Clear() => Lines.Clear();
		}
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerApp> { }

	[Collection("Server")]
	public class ServerTests
	{
		private readonly ServerApp app;

		public ServerTests(ServerApp app) { this.app = app; }

		/// <summary>
		/// Checks the condition before each 100 ms delay and returns false once the deadline
		/// passes. With 20 seconds that allows about 200 checks, and a condition already true
		/// returns without any delay.
		/// </summary>
		private static async Task<bool> WaitFor(Func<bool> condition, int seconds)
		{
			for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(100))
			{
				if (condition())
					return true;
			}
			return false;
		}

		[Fact]
		public async Task AfterLoginTheUserServiceHasATokenAndTheHubGetsItsPong()
		{
			await app.Authenticate();

			// The hub connects after the login without being awaited, so the test polls for it.
			Assert.True(await WaitFor(() => ServerCommunicationManagement.Instance.EventHub.IsHubConnected, 20), "the hub did not connect\n" + app.Log.GetContent());
			Assert.False(string.IsNullOrEmpty(await ServerCommunicationManagement.Instance.GetAccessToken(false)));
			Assert.NotEqual(Guid.Empty, ServerCommunicationManagement.Instance.UserId);
			// Needs the exact queued line "Pong ", as RecordingLog.Info produces it.
			Assert.True(await WaitFor(() => app.Log.Lines.Contains("Pong "), 20), "no Pong came over the hub");
		}

		[Fact]
		public void AServerVersionOfTwoPartsIsKeptAsTheServerNamesIt()
		{
			// A service version of sv-9.1 reads back as 9.1.
			Assert.Equal("9.1", new CALBEREL.SoldeTor.Android.Environment.VersionInformation(null, null) { ServiceVersion = "sv-9.1" }.ServiceVersion);
		}

		[Fact]
		public async Task AFaxOfTheJournalResolvesToItsPagesAsTheFaxViewReadsThem()
		{
			await app.Authenticate();
			var resolved = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			// The handler is attached before the resolve starts, so the event cannot be missed. It
			// is removed in finally because JournalCache is shared by all tests.
			CALBEREL.SoldeTor.Journal.EventHandlerJournalItemData handler = (s, e) => resolved.TrySetResult(e.Data);
			CALBEREL.SoldeTor.Journal.JournalCache.Instance.ResolvedJournalItemData += handler;
			try
			{
				// The resolve runs on the main thread; its result arrives through the event.
				AndroidHost.Run(() => CALBEREL.SoldeTor.Journal.JournalCache.Instance.ResolveJournalItemData("J5"));
				var data = await resolved.Task.WaitAsync(TimeSpan.FromSeconds(20));
				// The data is a JSON list of byte arrays that must hold exactly one page; its
				// first byte is checked.
				Assert.Equal(0x89, Assert.Single(Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<byte[]>>(data))[0]);
			}
			finally
			{
				CALBEREL.SoldeTor.Journal.JournalCache.Instance.ResolvedJournalItemData -= handler;
			}
		}

		[Fact]
		public async Task AChatAttachmentResolvesToBase64PagesAndItsMimeType()
		{
			await app.Authenticate();
			var resolved = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			CALBEREL.SoldeTor.Chats.EventHandlerAttachmentData handler = (s, e) => resolved.TrySetResult(e.Data);
			CALBEREL.SoldeTor.Chats.AttachmentCache.Instance.ResolvedAttachmentData += handler;
			try
			{
				AndroidHost.Run(() => CALBEREL.SoldeTor.Chats.AttachmentCache.Instance.ResolveAttachmentData("A1"));
				// The attachment arrives as a JSON object with MimeType and Pages, a list of
				// Base64 strings.
				var data = Newtonsoft.Json.Linq.JObject.Parse(await resolved.Task.WaitAsync(TimeSpan.FromSeconds(20)));
				Assert.Equal("image/png", data.Value<string>("MimeType"));
				// Exactly one page is required; its decoded first byte is checked.
				Assert.Equal(0x89, Convert.FromBase64String(Assert.Single(data.Value<Newtonsoft.Json.Linq.JArray>("Pages").Values<string>()))[0]);
			}
			finally
			{
				CALBEREL.SoldeTor.Chats.AttachmentCache.Instance.ResolvedAttachmentData -= handler;
			}
		}

		[Fact]
		public async Task CallForwardingListsOffAndDoNotDisturbAndAnInactiveNumberOnce()
		{
			await app.Authenticate();
			// The login restarts the server connection without waiting (SetWebServiceUrl); the hub connects once it has.
			Assert.True(await WaitFor(() => ServerCommunicationManagement.Instance.EventHub.IsHubConnected, 20), "the hub did not connect");
			var alice = app.Server.Store.UserByName("alice");
			// The desk phone, whose forwarding to the mobile number is stored inactive, is the active device.
			lock (app.Server.Store.Gate) alice.ActiveDevice = "VL-ALICE-DESK";
			try
			{
				var list = await CALBEREL.SoldeTor.Services.BusinessLogic.CallForwardingProcessService.Instance.GetAllCallForwardings();
				// Assert.Single fails on a duplicate entry as well as on a missing one, so each
				// type must be listed exactly once.
				Assert.True(Assert.Single(list, f => f.Type == SoldeTor.Utility.Server.Models.CallForwardingType.Off).IsActive);
				Assert.Single(list, f => f.Type == SoldeTor.Utility.Server.Models.CallForwardingType.DoNotDisturb);
				// The inactive forwarding to the stored mobile number must still be listed, once
				// and inactive.
				Assert.False(Assert.Single(list, f => f.CallNumber == "+49 170 1111111").IsActive);
			}
			finally
			{
				lock (app.Server.Store.Gate) alice.ActiveDevice = "VL-ALICE-SP";
			}
		}

		[Fact]
		public async Task AStartedMeetingIsTrashedByTheIdOfItsChatThatTheAppOpens()
		{
			await app.Authenticate();
			// The meeting command's reply ends with the new meeting's chat id, taken as its last
			// space-separated word.
			var chatId = app.Server.Execute("meeting alice Standup").Split(' ').Last();
			var done = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
			EventController.Instance.SendCommand("TrashJournalItem", chatId, r => done.TrySetResult(r), e => done.TrySetException(e));

			Assert.Equal(ResultTypes.Success, (await done.Task.WaitAsync(TimeSpan.FromSeconds(20))).ResultType);
			// Success alone is not enough: the meeting with that chat id must be gone from the
			// server's store.
			Assert.DoesNotContain(app.Server.Store.MeetingsOf(app.Server.Store.UserByName("alice")), m => m.ChatId == chatId);
		}
	}
}
