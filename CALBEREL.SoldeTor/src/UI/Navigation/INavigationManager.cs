/*
 * Central navigation contract. It reports the current tab, page and view type for both the current
 * and main views, shows action sheets and alerts that complete with a string or bool, and opens
 * each screen through a DisplayView method. It also calls JavaScript functions in web views by
 * name, with optional arguments and a target page or tab. Further calls pop pages and modals,
 * switch tabs, and set the connection state and status bar style. Tabs is a flags enum, so one
 * value can name several tabs at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.GUI.Framework;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Journal;
using CALBEREL.SoldeTor.Mvc.Dto.Meetings;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Navigation {
	public interface INavigationManager {
		ConnectionStates ConnectionState { get; }
		Tabs CurrentTab { get; }
		Page CurrentView { get; }
		Page CurrentViewMain { get; }
		ViewTypes CurrentViewType { get; }
		ViewTypes CurrentViewTypeMain { get; }
		bool IsDetailView { get; }
		bool IsModalView { get; }
		Task<string> DisplayActionSheetAddPhoneNumber(string phoneNumber);
		Task<string> DisplayActionSheetAttachment();
		Task<string> DisplayActionSheetChat(Conversation conversation);
		Task<string> DisplayActionSheetGroupChat(Conversation conversation);
		Task<string> DisplayActionSheetJournalItem();
		Task<string> DisplayActionSheetMeeting(Meeting meeting);
        Task<string> DisplayActionSheetShareActionsImage();
		Task<string> DisplayActionSheetShareActionsText();
		/// <summary>
		/// The two DisplayAlert overloads differ by an accept button: the four-argument form
		/// returns a bool, and this three-argument form only completes.
		/// </summary>
		Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
		void DisplayViewBackground();
		Task DisplayViewChat(string chatId, bool fromMeeting = false);
		Task DisplayViewChat(string chatId, string conferenceDbGuid, bool fromMeeting = false);
		Task DisplayViewChatAttachment(string attachmentId);
		Task DisplayViewChatAttachmentAddPhotoVideo(string chatId, System.IO.Stream imageStream);
		Task DisplayViewChatDetails();
		/// <summary>
		/// Not async; by default it authenticates when shown and starts with no validation error.
		/// </summary>
		void DisplayViewConnect(bool authenticateOnAppearing = true, TimeSpan? authenticateDelay = null, Exception exception = null, FRWCredentialsValidationResult validationResult = FRWCredentialsValidationResult.Ok);
		Task DisplayViewContact(string contactId, bool fromChat = false);
		Task DisplayViewEasterEgg();
		Task DisplayViewInfoCallAnnouncement();
		Task DisplayViewJournalItem(string journalItemId);
		Task DisplayViewJournalItemMessageFax(string journalItemId);
		Task DisplayViewLogging();
		Task DisplayViewConnectionTest();
		Task DisplayViewLogin(Exception exception);
		Task DisplayViewLogin(FRWCredentialsValidationResult validationResult);
		Task DisplayViewLoginScan();
		void DisplayViewMain();
		Task DisplayViewMeeting(string meetingId);
		Task DisplayViewMembers(ViewTypes viewType = ViewTypes.Unknown, Tabs tab = Tabs.Unknown);
		Task DisplayViewPresence(bool displayPatterns = false);
		Task DisplayViewCallForwarding();
		Task DisplayViewConsultation(Relayers relayer);
		Task DisplayViewConsultationContactDetail(Relayers relayer);
		Task DisplayViewReminder(string reminderId, string contactId = null, string phoneNumber = null, string journalItemId = null);
		Task DisplayViewSettings();
		Task DisplayViewSettingsDiagnostic();
		Task DisplayViewSoftphone(bool animated = true);
		Task DisplayViewDeveloperSettings();
		void EvaluateJavascript(string functionName);
		void EvaluateJavascript(string functionName, Page page);
		/// <summary>
		/// Only the two overloads that take both args and a target page or tab accept force, which
		/// defaults to false.
		/// </summary>
		void EvaluateJavascript(string functionName, string[] args, Page page, bool force = false);
		void EvaluateJavascript(string functionName, Tabs tabs);
		void EvaluateJavascript(string functionName, string[] args);
		Task DisplayViewSearchContacts();
		void EvaluateJavascript(string functionName, string[] args, Tabs tabs, bool force = false);
		List<T> GetExistingViews<T>() where T : Page;
		void HideKeyboard();
		void HideListActions();
		void HidePastePhoneNumber();
		void InitTab(bool popToRootWhenOpenedWithPushNotificationMessage = true);
		void OpenSettings();
		void OpenSettingsCallAnnouncement();
		Task PopAsync();
		Task PopModalAsync(bool animate = true);
		Task PopToRootAsync();
		Task PopAllModalsInModalStackAsync(bool animate = true);
		void ReloadWebViews(bool onlyReloadIfUninitialized = false);
		void RemovePage(Page page);
		void SelectChildTab(Tabs tab);
		void SelectTab(Tabs tab, string tabData = null);
		void SetConnectionState(ConnectionStates connectionStates);
		void SetMenuSwipe(bool gestureEnabled);
		void SetStatusBarStyle(StatusBarStyles statusBarStyle);
		void SetStatusNew(string id, bool isNew = false);
		void SetStatusUnread(string id, bool isUnread = false);
		void ShowMenu(bool showMenu);
		void Start(App.ApplicationStates applicationState = App.ApplicationStates.Active);
		bool WebViewInitialized(Tabs tab);
        Task RequestForCallerIdPermissionIfNecessary();
	}

	/// <summary>
	/// Default is another name for Dark and Localized for Light, so checks on either name match the
	/// same value.
	/// </summary>
	public enum StatusBarStyles {
		Dark,
		Hidden,
		Light,

		// Older names of the same values.
		Default = Dark,
		Localized = Light
	}
	
	/// <summary>
	/// Single tabs are powers of two so they combine with |. For example, Meetings | Reminders |
	/// Agenda is 16 + 32 + 64 = 112, the value of Appointments, and All is 1 + 2 + 4 + 8 + 16 + 32
	/// + 64 = 127.
	/// </summary>
	[Flags]
	public enum Tabs {
		Unknown = 0,
		Chats = 1,
		Contacts = 2,
		Home = 4,
		JournalItems = 8,
		Meetings = 16,
		Reminders = 32,
		Agenda = 64,

		All = Chats | Contacts | Home | JournalItems | Meetings | Reminders | Agenda,
		Appointments = Meetings | Reminders | Agenda,
		/// <summary>
		/// ServerStatus takes the next bit, 128, and is not part of All, so a test against All
		/// leaves it out.
		/// </summary>
		ServerStatus = 128,

		// Older names of the same values.
		None = Unknown,
		/// <summary>
		/// Connector and None are 0, like Unknown, and HasFlag with a 0 flag is true for every
		/// value, so test for them with equality.
		/// </summary>
		Connector = Unknown,
		/// <summary>
		/// Dashboard and Presence share Home's bit, and Journal and Calls share JournalItems', so
		/// setting one name sets the other.
		/// </summary>
		Dashboard = Home,
		Presence = Home,
		Journal = JournalItems,
		Calls = JournalItems,
		TextMessages = Chats
	}
}
