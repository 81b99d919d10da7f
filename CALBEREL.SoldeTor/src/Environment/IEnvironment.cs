/*
 * Declares the contracts through which shared code reads its host: current and default UI
 * cultures, URLs built from relative paths, screen scale and size, a shared file with its type and
 * stream, a typed key-value settings store, and device and service version data.
 * IVersionInformation extends IMobileDevice and pairs its version properties with checks against
 * ServiceVersions, an enum that groups feature names under shared numeric values.
 */
using System.Globalization;
using System.IO;
using CALBEREL.SoldeTor.Net;
using SoldeTor.Utility.Client;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Environment {
	public interface IGlobalization {
		CultureInfo CurrentUICulture { get; }
		CultureInfo DefaultUICulture { get; }
	}
}

namespace CALBEREL.SoldeTor.Environment {
	public interface ILocalBaseUrl {
		string Get(string relativePath);
	}
}

namespace CALBEREL.SoldeTor.Environment {
	public interface IScreen {
		double Scale { get; }
		Size Size { get; }
	}
}

namespace CALBEREL.SoldeTor.Environment {
	public interface ISharedFile {
		string Path { get; }
		SharedFileTypes Type { get; }
		Stream GetStream();
	}
	
	public enum SharedFileTypes
	{
		Image,
		Unknown
	}
}

namespace CALBEREL.SoldeTor.Environment {
	public interface ISharedSettings {
		T GetValue<T>(string key);
		void SetValue<T>(string key, T value);
	}
}

namespace CALBEREL.SoldeTor.Environment {
	public interface IVersionInformation : IMobileDevice {
		int Build { get; }
		string Device { get; }
		string ServiceVersion { get; set; }
		string ServiceVersionRaw { get; }
		string Version { get; }
		int VersionSdk { get; }
		int VersionSdkPie { get; }
		int VersionSdkTiramisu { get; }
		bool CheckServiceVersion(ServiceVersions serviceVersion);
		bool UseNormalPushesForCallAnnouncement();
		bool UseCallAnnouncement();
		bool UseSoftphone();
	}
	
	/// <summary>
	/// Many members share one value, so they are aliases. Comparisons cannot tell them apart,
	/// ToString on such a value may return any of its names, and two of them cannot both be case
	/// labels in one switch.
	/// </summary>
	public enum ServiceVersions
	{
		ClearActions = 6000000,
		ModelFeatures = 6000000,
		ModelInitializationStates = 6000000,
		SetStatus = 6000000,
		ModelFeaturesSms = 6000001,
		ModelLicenses = 6000001,
		QueryStringWithId = 6000001,
		UpdateChatEnabled = 6000001,
		ViewContactFromChat = 6000001,
		ModelAnyDeviceStandalone = 6000002,
		NumberOfServerEventsInQueue = 6000003,
		ViewChatDetails = 6000004,
		CallAnnouncement = 6000005,
		ModelAnyDevice = 6000006,
		PresenceClose = 6000007,
		ChatSessionId = 7000000,
		DialName = 7000000,
		EventIdsOfTypeString = 7000000,
		HideAllActions = 7000000,
		ModelIMAttachments = 7000000,
		ModelMeetings = 7000000,
		PastePhoneNumber = 7000000,
		WidgetsPresence = 7000000,
		CallAnnouncmentWithNormalPushV7 = 7000002,
		GetState = 8000000,
		NewEntriesCount = 8000000,
		PNMessageTypesMeeting = 8000000,
		PNMessageTypesReminder = 8000000,
		SetEntriesToRead = 8000000,
		SetupMeeting = 8000000,
		StartNewChat = 8000000,
		StartNewMeeting = 8000000,
		MeetingsCount = 8000000,
		MarkAllAsRead = 8000000,
		LocalPushes = 8000000,
		ModelReminders = 8001000,
		CallAnnouncmentWithNormalPushV8 = 8001001,
		WebClient = 9000000,
		Softphone = 9000000,

		// Older names of the same values.
		V6_0_5 = 6000005,
		V7_0_0_0 = 7000000,
		V8_0_0 = 8000000,
		V8_1_0_0 = 8001000,
		/// <summary>
		/// Defined from WidgetsPresence rather than a number, so it follows that member if its
		/// value ever changes, unlike the numeric aliases above.
		/// </summary>
		SupportsWidgetsPresence = WidgetsPresence
	}
}
