// Stand-in for Android.Manifest (permission names) and Android.Resource (framework resource ids).
namespace Android
{
	public static class Manifest
	{
		/// <summary>
		/// Only these permission names are defined here; Android's Manifest.Permission has many
		/// more.
		/// </summary>
		public static class Permission
		{
			public const string BindTelecomConnectionService = "android.permission.BIND_TELECOM_CONNECTION_SERVICE";
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
			public const string Camera = "android.permission.CAMERA";
			public const string Flashlight = "android.permission.FLASHLIGHT";
			public const string ManageOwnCalls = "android.permission.MANAGE_OWN_CALLS";
			public const string ReadCallLog = "android.permission.READ_CALL_LOG";
			public const string ReadContacts = "android.permission.READ_CONTACTS";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string ReorderTasks = "android.permission.REORDER_TASKS";
			public const string WriteContacts = "android.permission.WRITE_CONTACTS";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
			public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
			public const string ModifyAudioSettings = "android.permission.MODIFY_AUDIO_SETTINGS";
			public const string Internet = "android.permission.INTERNET";
			public const string WakeLock = "android.permission.WAKE_LOCK";
			public const string Vibrate = "android.permission.VIBRATE";
			public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
			public const string UseFullScreenIntent = "android.permission.USE_FULL_SCREEN_INTENT";
			public const string RequestIgnoreBatteryOptimizations = "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Paste = 16908322;
			public const int Content = 16908290;
		}
	}
}
