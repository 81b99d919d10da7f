namespace Xamarin.Forms
{
	/// <summary>
	/// Intent categories of the home-screen shortcuts; MainActivity's intent filter and HandleShortcutIntent read them.
	/// </summary>
	public static class Shortcut
	{
		public const string ShortcutContacts = "com.calberel.mxphoneconnect.shortcut.CONTACTS";
		public const string ShortcutChats = "com.calberel.mxphoneconnect.shortcut.CHATS";
		public const string ShortcutJournal = "com.calberel.mxphoneconnect.shortcut.JOURNAL";
		public const string ShortcutMeetings = "com.calberel.mxphoneconnect.shortcut.MEETINGS";
		public const string ShortcutAppointments = "com.calberel.mxphoneconnect.shortcut.APPOINTMENTS";
	}
}
