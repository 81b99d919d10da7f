/*
 * Identifies each screen by an explicit number from 0 to 30. Unknown is 27, not 0, so a default
 * ViewTypes value is Background rather than Unknown.
 */
namespace CALBEREL.SoldeTor.UI.Navigation {
	public enum ViewTypes {
		Background = 0,
		Chat = 1,
		ChatAttachment = 2,
		ChatAttachmentAddPhotoVideo = 3,
		ChatDetails = 4,
		Connect = 5,
		Contact = 6,
		EasterEgg = 7,
		InfoCallAnnouncement = 8,
		JournalItem = 9,
		JournalItemMessageFax = 10,
		Logging = 11,
		Login = 12,
		ConnectionTest = 13,
		LoginScan = 14,
		Main = 15,
		Meeting = 16,
		Members = 17,
		Presence = 18,
		CallForwarding = 19,
		Consultation = 20,
		ConsultationContactDetail = 21,
		Reminder = 22,
		Settings = 23,
		SettingsDiagnostic = 24,
		Softphone = 25,
		SoftphoneDebug = 26,
		Unknown = 27,
		ViewSearchContacts = 28,
		DeveloperSettings = 29,
		DataTransferHtmlView = 30,

		// Older names of the same values.
		None = Unknown,
		/// <summary>
		/// These are further names for Main, Connect and Members, so ToString may print either
		/// name.
		/// </summary>
		ViewMain = Main,
		ViewConnect = Connect,
		ViewMembers = Members

	}
}
