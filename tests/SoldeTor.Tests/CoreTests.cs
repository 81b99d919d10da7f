using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.DataBase.Contacts;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Services;
using CALBEREL.SoldeTor.Services.Data;
using CALBEREL.SoldeTor.Settings;
using SoldeTor.Utility.API;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.Models;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>
	/// 006 core through its own classes: contact cache, server events.
	/// The app's data folders point into a fresh temp folder.
	/// </summary>
	[Collection("Core")]
	public class CoreTests
	{
		static readonly string root = Path.Combine(Path.GetTempPath(), "SoldeTor.CoreTests." + Guid.NewGuid().ToString("N"));

		static CoreTests()
		{
			Directory.CreateDirectory(root);
			// LocalApplicationData (the SQLite files) and the Essentials data folder (preferences, secure storage).
			System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "localappdata"));
			Directory.CreateDirectory(Path.Combine(root, "localappdata"));
			Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(root, "appdata");
		}

		[Fact]
		public async Task ContactCacheAnswersASearchFromStoredLiteContacts()
		{
			var anonymous = ServerCommunicationManagement.Instance == null;
			ServerCommunicationManagement.InitApiClient(Guid.NewGuid(), new LogAdapterWithLevel(LogUncategorized.Instance));
			var dependencies = new Dependencies(new ContactCache(new ContactItems(Path.Combine(root, "Contacts.db"))));
			var source = new ContactSourceGarveNix(dependencies);

			await dependencies.ContactCache.SaveContactsAsync(ContactLite.SourceType.GarveNix, new[]
			{
				new ContactLite(ContactLite.SourceType.GarveNix, "1") { FirstName = "Anna", LastName = "Schmidt", MobileNumber = "+49 170 1234567" },
				new ContactLite(ContactLite.SourceType.GarveNix, "2") { FirstName = "Bernd", LastName = "Maier", Company = "Schmidt AG" },
				new ContactLite(ContactLite.SourceType.GarveNix, "3") { FirstName = "Carla", LastName = "Huber" },
			}, new CacheStatus(source.SourceName, DateTime.UtcNow));

			// The source has no server: the answer comes from the stored contacts.
			var found = (await source.GetContacts("schmidt -bernd")).ToList();
			Assert.Equal(new[] { "1" }, found.Select(c => c.Id));
			Assert.Equal("+49 170 1234567", found[0].MobileNumber);
			Assert.Equal(new[] { "3" }, (await source.GetContacts("hub")).Select(c => c.Id));
			// The first Init wins: an anonymous instance made here would stay in place of the one the app's start makes in a later test.
			if (anonymous) typeof(ServerCommunicationManagement).GetProperty(nameof(ServerCommunicationManagement.Instance)).SetValue(null, null);
		}

		[Fact]
		public void ServerEventFromTheLongPollIsParsedIntoItsTypeAndData()
		{
			// The long-poll's ResultData as the server sends it; the app picks each Event by its Type and reads its Data.
			var xml = global::SoldeTor.StubServer.Store.EventsXml(new[]
			{
				(1L, "IMTemplateChanged", "{\"AttachmentsAllow\":true,\"AttachmentsMaxSize\":4096}"),
				(2L, "PresenceChanged", "{\"AttachmentsAllow\":false,\"AttachmentsMaxSize\":1}"),
			});
			ServerApp.BootPhone();
			HttpClientFactory.Instance ??= new HttpClientFactory();
			var changed = 0;
			EventHandler onChanged = (s, e) => changed++;
			App.ModelIMAttachmentsChanged += onChanged;
			try
			{
				// App's handler of EventController.OnEvent (on an App without its pages), on the main thread as the long-poll calls it.
				var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
				var onEvent = typeof(App).GetMethod("EventController_OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
				Android.Host.AndroidHost.Run(() => onEvent.Invoke(app, new object[] { EventController.Instance, new Result(ResultTypes.EventList, ResultCodes.Success, xml, null) }));
			}
			finally
			{
				App.ModelIMAttachmentsChanged -= onChanged;
			}

			Assert.Equal(1, changed);
			Assert.True(App.ModelIMAttachmentsAllow);
			Assert.Equal(4096, App.ModelIMAttachmentsMaxSize);
		}

		sealed class Dependencies : IServicesDependencyContainer
		{
			public Dependencies(IContactCache contactCache) { ContactCache = contactCache; }
			public IServerCommunicationManagement ServerCommunication => ServerCommunicationManagement.Instance;
			public IApiClient ApiClient => ServerCommunicationManagement.Instance.ApiClient;
			public ICallForwardingDataService CallForwardingDataService => null;
			public IContactCache ContactCache { get; }
			public global::SoldeTor.Softphone.Core.Services.IAvatarProvider AvatarProvider => null;
			public ILogWithLevel Log { get; } = new LogAdapterWithLevel(LogUncategorized.Instance);
		}
	}
}
