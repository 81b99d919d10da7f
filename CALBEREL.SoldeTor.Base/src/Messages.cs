/*
 * Names messages by string identifier. These cover requests to launch mail, the log mail, maps,
 * SMS, calls and URLs, and to select tabs, set badges, set the status bar style, share and upload.
 * They also cover notices such as feature or view type changes, scan and access request results,
 * and marking all calls or chats as read. Each value is the field name after MESSAGE_ in Pascal
 * case; for example, MESSAGE_LAUNCHEMAILLOG is "LaunchEmailLog".
 */
namespace CALBEREL.SoldeTor.Base
{
	/// <summary>
	/// The fields are static readonly, not const, so they cannot serve as switch case labels or
	/// attribute arguments; compare them with equality instead.
	/// </summary>
	public static class Messages
	{
		public static readonly string MESSAGE_COMMANDISVISIBLECHANGED = "CommandIsVisibleChanged";
		public static readonly string MESSAGE_EVAL = "Eval";
		public static readonly string MESSAGE_FEATURESCHANGED = "FeaturesChanged";
		public static readonly string MESSAGE_LAUNCHEMAIL = "LaunchEmail";
		public static readonly string MESSAGE_LAUNCHEMAILLOG = "LaunchEmailLog";
		public static readonly string MESSAGE_LAUNCHMAPS = "LaunchMaps";
		public static readonly string MESSAGE_LAUNCHSMS = "LaunchSms";
		public static readonly string MESSAGE_LAUNCHTEL = "LaunchTel";
		public static readonly string MESSAGE_OPENURL = "OpenUrl";
		public static readonly string MESSAGE_REQUESTACCESSRESULT = "RequestAccessResult";
		public static readonly string MESSAGE_SCANRESULT = "ScanResult";
		public static readonly string MESSAGE_SCROLLENABLED = "ScrollEnabled";
		/// <summary>
		/// SelectChildTab and SelectedChildTab are two separate names that differ only by "ed", and
		/// using one in place of the other still compiles.
		/// </summary>
		public static readonly string MESSAGE_SELECTCHILDTAB = "SelectChildTab";
		public static readonly string MESSAGE_SELECTEDCHILDTAB = "SelectedChildTab";
		public static readonly string MESSAGE_SELECTTAB = "SelectTab";
		public static readonly string MESSAGE_SETAPPLICATIONICONBADGE = "SetApplicationIconBadge";
		public static readonly string MESSAGE_SETBADGE = "SetBadge";
		public static readonly string MESSAGE_SETSTATUSBARSTYLE = "SetStatusBarStyle";
		public static readonly string MESSAGE_SHARE = "Share";
		public static readonly string MESSAGE_SHAREMEETINGINFO = "ShareMeetingInfo";
		public static readonly string MESSAGE_UPLOAD = "Upload";
		public static readonly string MESSAGE_UPLOADPROGRESS = "UploadProgress";
		public static readonly string MESSAGE_VIEWTYPECHANGED = "ViewTypeChanged";
		public static readonly string MESSAGE_MARKALLCALLSASREAD = "MarkAllCallsAsRead";
		public static readonly string MESSAGE_MARKALLCHATSASREAD = "MarkAllChatsAsRead";
	}
}
