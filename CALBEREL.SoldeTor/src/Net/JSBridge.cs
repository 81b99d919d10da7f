/*
 * Turns commands from the app's web pages into native actions and sends results back to the pages.
 * Each command arrives as an xpc URI: the host names the action and the query carries a Base64
 * payload. Execute decodes the payload and dispatches on the host to a handler, and for handlers
 * that return a task it serializes the Result to JSON and invokes the success or failure callback
 * on the main thread. Handlers show native dialogs, call the platform bridge held in
 * JSBridgePlatform, or push data back through NavigationManager.EvaluateJavascript. All commands
 * share one instance, built by the static constructor, whose JSBridgePlatform must be assigned
 * before commands that use it arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.LocalNotifications;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Meetings;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Meetings;
using CALBEREL.SoldeTor.Net.Contracts;
using CALBEREL.SoldeTor.Services;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.TelephonyDevices;
using CALBEREL.SoldeTor.UI;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Clipboard = CALBEREL.SoldeTor.Environment.Clipboard;
using Device = Xamarin.Forms.Device;
using Xamarin.Essentials;
using Xamarin.Forms;
using SoldeTor.Environment.Core;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Net
{
    /// <summary>
    /// The constructor is private and the static constructor builds the only instance, so every
    /// caller shares one DirectCallButtonTitle and one JSBridgePlatform through Instance. Handlers
    /// keep no per-command state in fields: whatever a command needs comes from its query or from
    /// other singletons such as NavigationManager and CallService.
    /// </summary>
    public class JSBridge : IJSBridge
    {
        /// <summary>
        /// Typed as the interface, so callers going through Instance reach only the members
        /// IJSBridge exposes. It is readonly and set once in the static constructor, so it cannot
        /// be replaced later.
        /// </summary>
        private static readonly IJSBridge instance;

        /// <summary>
        /// A static constructor runs once, before the first use of any static member, so Instance
        /// is never null when read.
        /// </summary>
        static JSBridge()
        {
            instance = new JSBridge();
        }

        #region Properties

        /// <summary>
        /// Read once, when the single instance is built. DisplayCallOptionsActionSheetIfNecessary
        /// adds this string as a button, and CallBasedOnUserChoice compares the pressed button's
        /// title with it. Both therefore see the same value, even when they run far apart in time.
        /// </summary>
        string DirectCallButtonTitle = Texts.ActionSheetCallSetup_ButtonDirectCallTitle;

        public static IJSBridge Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Assigned from outside after construction. Commands such as hangup, searchcontacts,
        /// setreminderdone and the three telephony-device commands call it with no null check.
        /// Until it is set, those commands throw inside Execute's try, and the catch reports the
        /// error.
        /// </summary>
        public IJSBridgePlatform JSBridgePlatform { get; set; }

        private const string JS_SERVER_MICROPHONE_PERMISSION_CHANGED_NAME = "onMicrophonePermissionChanged";
        #endregion

        #region Methods

        /// <summary>
        /// Private, so the static constructor is the only place an instance is created.
        /// </summary>
        private JSBridge()
        {
        }

        /// <summary>
        /// Builds the plain-text meeting details that are shared or copied. Type must be "Member",
        /// "Members" or "Moderator"; any other value yields only the subject, date and organizer
        /// header. meetingInfoDialInNumbers must not be null, because Any() is called on it.
        /// </summary>
        string CreateSharedMeetingInfo(string meetingDate, string meetingOrganizer, string meetingSubject, bool meetingInfoIsModerator, bool meetingInfoIsDialInEnabled,
                                       bool meetingInfoIsWebMeetingEnabled, string meetingInfoDialInId, string meetingInfoDialInNumber,
                                       IEnumerable<MeetingInfoDialInNumber> meetingInfoDialInNumbers, string meetingInfoMeetingId, string meetingInfoMemberPIN,
                                       string meetingInfoModeratorPIN, string meetingInfoWebMeetingUrl, string type, bool showDialInId = true,
                                       bool showWebMeetingUrlForMember = false)
        {
            // Sections are appended in a fixed order for each type. The dial-in ID, PIN and web
            // URL appenders add a blank separator only when the builder already holds text, so
            // output that begins with one of those sections has no leading blank line.
            var stringBuilder = new StringBuilder();

            // The header is written only when at least one of subject, date or organizer has a
            // value. Each line present comes out as "Label: value", always in the order subject,
            // date, organizer.
            if (!string.IsNullOrEmpty(meetingDate) || !string.IsNullOrEmpty(meetingOrganizer) || !string.IsNullOrEmpty(meetingSubject))
            {
                // The title line from Texts.Meeting is followed by an empty line, then by one line
                // for each non-empty field. Example: subject "Budget" and organizer "Sales" with
                // no date give four lines: the title, a blank line, the subject label with ":
                // Budget", and the organizer label with ": Sales".
                stringBuilder.AppendLine(Texts.Meeting);
                stringBuilder.AppendLine();

                if (!string.IsNullOrEmpty(meetingSubject))
                {
                    stringBuilder.AppendFormat("{0}: {1}", Texts.MeetingSubject, meetingSubject);
                    stringBuilder.AppendLine();
                }
                if (!string.IsNullOrEmpty(meetingDate))
                {
                    stringBuilder.AppendFormat("{0}: {1}", Texts.MeetingDate, meetingDate);
                    stringBuilder.AppendLine();
                }
                if (!string.IsNullOrEmpty(meetingOrganizer))
                {
                    stringBuilder.AppendFormat("{0}: {1}", Texts.MeetingOrganizer, meetingOrganizer);
                    stringBuilder.AppendLine();
                }
            }

            // The match is exact and case-sensitive. "member" or a null type falls through every
            // case, so the result is only the header, or an empty string when the header fields
            // are empty too.
            switch (type)
            {
                case "Member":
                    // For a single member the web URL is included only when
                    // showWebMeetingUrlForMember is set, and all of the appenders run as soon as
                    // either side of the condition holds. Each appender then checks its own fields
                    // again, so even with dial-in disabled the dial-in numbers or PIN can still
                    // appear.
                    if (meetingInfoIsDialInEnabled && (meetingInfoDialInNumbers.Any() || !string.IsNullOrEmpty(meetingInfoMemberPIN) || !string.IsNullOrEmpty(meetingInfoMeetingId) || (showDialInId && !string.IsNullOrEmpty(meetingInfoDialInId))) ||
                        (showWebMeetingUrlForMember && meetingInfoIsWebMeetingEnabled && !string.IsNullOrEmpty(meetingInfoWebMeetingUrl))
                    )
                    {
                        // The order of these four calls fixes the order of the sections in the
                        // shared text: web URL, dial-in numbers, PIN, then dial-in ID.
                        CreateSharedMeetingInfo_AppendWebMeetingUrl(showWebMeetingUrlForMember, meetingInfoIsWebMeetingEnabled, meetingInfoWebMeetingUrl, stringBuilder);
                        CreateSharedMeetingInfo_AppendDialInNumbers(meetingInfoDialInNumbers, stringBuilder);
                        CreateSharedMeetingInfo_AppendMemberPIN(meetingInfoMeetingId, meetingInfoMemberPIN, stringBuilder);
                        CreateSharedMeetingInfo_AppendDialInId(showDialInId, meetingInfoDialInId, stringBuilder);
                    }

                    break;

                case "Members":
                    // For "Members" the web URL is always considered, and dial-in numbers and PIN
                    // appear only when dial-in is enabled. The dial-in ID is never included here.
                    if (meetingInfoIsDialInEnabled && (meetingInfoDialInNumbers.Any() || !string.IsNullOrEmpty(meetingInfoMemberPIN) || !string.IsNullOrEmpty(meetingInfoMeetingId)) ||
                        (meetingInfoIsWebMeetingEnabled && !string.IsNullOrEmpty(meetingInfoWebMeetingUrl))
                    )
                    {
                        // Passing true leaves the decision to the enabled flag and a non-empty
                        // URL, with no per-caller switch as in the Member case.
                        CreateSharedMeetingInfo_AppendWebMeetingUrl(true, meetingInfoIsWebMeetingEnabled, meetingInfoWebMeetingUrl, stringBuilder);

                        if (meetingInfoIsDialInEnabled)
                        {
                            CreateSharedMeetingInfo_AppendDialInNumbers(meetingInfoDialInNumbers, stringBuilder);
                            CreateSharedMeetingInfo_AppendMemberPIN(meetingInfoMeetingId, meetingInfoMemberPIN, stringBuilder);
                        }
                    }

                    break;

                case "Moderator":
                    // The moderator text contains only dial-in details, never the web URL. The
                    // moderator PIN is not written by any branch.
                    if (meetingInfoIsDialInEnabled)
                    {
                        // This is the same test as the dial-in part of the Member case. A
                        // moderator with dial-in enabled but no numbers, no PIN, no meeting ID and
                        // no shown dial-in ID therefore gets only the header.
                        if (meetingInfoDialInNumbers.Any() || !string.IsNullOrEmpty(meetingInfoMemberPIN) || !string.IsNullOrEmpty(meetingInfoMeetingId) || (showDialInId && !string.IsNullOrEmpty(meetingInfoDialInId)))
                        {
                            CreateSharedMeetingInfo_AppendDialInNumbers(meetingInfoDialInNumbers, stringBuilder);
                            CreateSharedMeetingInfo_AppendMemberPIN(meetingInfoMeetingId, meetingInfoMemberPIN, stringBuilder);
                            CreateSharedMeetingInfo_AppendDialInId(showDialInId, meetingInfoDialInId, stringBuilder);
                        }
                    }

                    break;
            }

            // AppendLine ends each line with Environment.NewLine, so the text ends with a line
            // break whenever any section or header line was written.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the dial-in ID label and then, on the next line, the ID indented by four spaces.
        /// If showDialInId is false or the ID is empty, nothing is written, not even the separator.
        /// </summary>
        void CreateSharedMeetingInfo_AppendDialInId(bool showDialInId, string meetingInfoDialInId, StringBuilder stringBuilder)
        {
            if (!showDialInId || string.IsNullOrEmpty(meetingInfoDialInId))
            {
                return;
            }

            // A blank separator line is added only when text already exists, so the output never
            // starts with an empty line.
            if (stringBuilder.Length > 0)
            {
                stringBuilder.AppendLine();
            }

            stringBuilder.AppendLine(Texts.Meeting_DialInId);
            stringBuilder.AppendFormat("    {0}", meetingInfoDialInId);
            stringBuilder.AppendLine();
        }

        /// <summary>
        /// Lists every entry passed in, one per line under the dial-in number label. Entries are
        /// not de-duplicated, so a number supplied twice is printed twice, once under each
        /// language.
        /// </summary>
        void CreateSharedMeetingInfo_AppendDialInNumbers(IEnumerable<MeetingInfoDialInNumber> meetingInfoDialInNumbers, StringBuilder stringBuilder)
        {
            // Returns nothing unless at least one entry has a number, yet entries with an empty
            // number are still listed below if another entry has one. Unlike the other sections,
            // the leading blank line here is not conditional.
            if (!meetingInfoDialInNumbers.Any(d => !string.IsNullOrEmpty(d.DialInNumber)))
            {
                return;
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine(Texts.Meeting_DialInNumber);

            // Entries are sorted by language; with ordinal-style ordering, null and empty
            // languages come first. Example line: "    +49 89 1234 (Deutsch)", or just the number
            // when there is no language.
            foreach (var meetingInfoDialInNumber in meetingInfoDialInNumbers.OrderBy(d => d.Language))
            {
                if (string.IsNullOrEmpty(meetingInfoDialInNumber.Language))
                {
                    stringBuilder.AppendFormat("    {0}", meetingInfoDialInNumber.DialInNumber);
                }
                else
                {
                    stringBuilder.AppendFormat("    {0} ({1})", meetingInfoDialInNumber.DialInNumber, meetingInfoDialInNumber.Language);
                }

                stringBuilder.AppendLine();
            }
        }

        /// <summary>
        /// Writes the member PIN label followed by the PIN, or by the meeting ID when the PIN is
        /// empty; with both empty nothing is written. Example: an empty PIN and meeting ID "4711"
        /// give the PIN label and then "    4711".
        /// </summary>
        void CreateSharedMeetingInfo_AppendMemberPIN(string meetingInfoMeetingId, string meetingInfoMemberPIN, StringBuilder stringBuilder)
        {
            if (string.IsNullOrEmpty(meetingInfoMemberPIN) && string.IsNullOrEmpty(meetingInfoMeetingId))
            {
                return;
            }

            if (stringBuilder.Length > 0)
            {
                stringBuilder.AppendLine();
            }

            stringBuilder.AppendLine(Texts.Meeting_MemberPIN);
            // The meeting ID stands in for the PIN under the same label when no PIN is set.
            stringBuilder.AppendFormat("    {0}", !string.IsNullOrEmpty(meetingInfoMemberPIN) ? meetingInfoMemberPIN : meetingInfoMeetingId);
            stringBuilder.AppendLine();
        }

        /// <summary>
        /// The URL is written only when showWebMeetingUrl, the enabled flag and a non-empty URL all
        /// hold. The Member case passes showWebMeetingUrlForMember here, the Members case passes
        /// true, and the Moderator case does not call this method.
        /// </summary>
        void CreateSharedMeetingInfo_AppendWebMeetingUrl(bool showWebMeetingUrl, bool meetingInfoIsWebMeetingEnabled, string meetingInfoWebMeetingUrl, StringBuilder stringBuilder)
        {
            if (!showWebMeetingUrl || !meetingInfoIsWebMeetingEnabled || string.IsNullOrEmpty(meetingInfoWebMeetingUrl))
            {
                return;
            }

            if (stringBuilder.Length > 0)
            {
                stringBuilder.AppendLine();
            }

            stringBuilder.AppendLine(Texts.Meeting_WebMeetingUrl);
            stringBuilder.AppendFormat("    {0}", meetingInfoWebMeetingUrl);
            stringBuilder.AppendLine();
        }

        /// <summary>
        /// Entry point for page commands. Synchronous handlers report errors through the catch
        /// below, and handlers that return a task report through the continuation at the end. A
        /// handler that neither returns a task nor throws gives the page no callback at all.
        /// </summary>
        public void Execute(Uri uri, Action<string> onExecuteSucceeded, Action<Exception> onExecuteFailed)
        {
            // These are declared outside the try so the catch can log host and query. A failure
            // before they are assigned, such as a null URI, logs them as empty strings. The
            // continuations of the two view-new cases capture currentView.
            Page currentView = null;
            var host = string.Empty;
            var query = string.Empty;

            try
            {
                // Checked first, so a null URI fails with a named argument before Host is read.
                if (uri == null)
                {
                    throw new ArgumentNullException("uri");
                }

                // The host is lower-cased before matching, so command names are not
                // case-sensitive, while the scheme check below is.
                host = uri.Host.ToLower();

                // Query strips the leading "?" and decodes the rest from Base64. Without a query,
                // query stays empty rather than null.
                if (uri.Query.Length > 0)
                {
                    // Substring(1) drops the "?" that Uri.Query includes. The decoded text is the
                    // single argument each handler receives, and its shape differs by command:
                    // plain text, a comma list, a newline pair or JSON.
                    query = uri.Query.Substring(1).ConvertFromBase64();
                }

                // The scheme is checked only after the query has been decoded, so a faulty payload
                // fails here first. Either way the catch below handles it.
                if (!uri.Scheme.Equals("xpc"))
                {
                    throw new ArgumentException("URI scheme \"xpc\" has to be specified.");
                }

                // Only commands that assign task produce a result for the page. Fire-and-forget
                // commands give no callback, and a null task is skipped by the ?. below.
                Task<Result> task = null;

                // Each case either assigns task, so the page gets a JSON result later, or runs a
                // handler for its side effects only. A new command that must answer the page has
                // to assign task in its case.
                switch (host)
                {
                    case "addphonenumber":
                        // Success is reported once the add-phone-number sheet closes, whatever the
                        // user chose.
                        task = this.ExecuteAddPhoneNumber(query);
                        break;

                    case "closeview":
                        // ExecuteCloseView is async void, so this case moves on before the pop
                        // completes, and no result goes to the page.
                        ExecuteCloseView();
                        break;
                    
                    case "copychatmessage":
                        ExecuteCopyChatMessage(query);
                        break;
                    
                    case "dial":
                        // The task may be null in softphone mode; DialUsingAppropriateProcess
                        // explains when.
                        task = this.DialUsingAppropriateProcess(query);
                        break;

                    case "dialsoftphone":
                        task = this.ExecuteDialSoftphone(query);
                        break;

                    case "getcontact":
                        task = this.ExecuteGetContact(query);
                        break;

                    case "hangup":
                        task = JSBridgePlatform.Hangup();
                        break;
                    
                    case "log":
                        this.ExecuteLog(query);
                        break;

                    case "message":
                        task = this.ExecuteMessage(query);
                        break;

                    case "moregroupchat":
                        this.ExecuteMoreGroupChat(query);
                        break;

                    case "moremeeting":
                        this.ExecuteMoreMeeting(query);
                        break;

                    case "notification":
                        this.ExecuteNotification(query);
                        break;

                    case "onblur":
                        // Broadcasts the blur event with this bridge as the sender. Only
                        // subscribers registered for IJSBridge and "OnBlur" receive it.
                        MessagingCenter.Send<IJSBridge>(this, "OnBlur");
                        break;

                    case "opensettings":
                        NavigationManager.Instance.OpenSettings();
                        break;

                    case "openurl":
                        this.ExecuteOpenUrl(query);
                        break;

                    case "pastephonenumber":
                        this.ExecutePastePhoneNumber();
                        break;

                    case "removemember":
                        task = this.ExecuteRemoveMember(query);
                        break;

                    case "requestcallservicestate":
                        this.ExecuteRequestCallServiceState();
                        break;

                    case "resolvecontactpicture":
                        // The decoded query is passed on unchanged as the contact reference to
                        // resolve.
                        PictureCache.Instance.ResolveContactPicture(query);
                        break;

                    case "scrollenabled":
                        this.ExecuteScrollEnabled(query);
                        break;

                    case "searchcontacts":
                        task = JSBridgePlatform.SearchContacts(query);
                        break;

                    case "searchcontactsreset":
                        JSBridgePlatform.SearchContactsReset();
                        break;

                    case "setactionsvisible":
                        this.ExecuteSetActionsVisible(query);
                        break;

                    case "setaudioinactive":
                        this.ExecuteSetAudioInactive();
                        break;

                    case "setrolemoderator":
                        task = this.ExecuteSetRoleModerator(query);
                        break;

                    case "setstatusnew":
                        NavigationManager.Instance.SetStatusNew(query);
                        break;

                    case "setstatusunread":
                        NavigationManager.Instance.SetStatusUnread(query);
                        break;

                    case "sharemeetinginfo":
                        this.ExecuteShareMeetingInfo(query);
                        break;

                    case "startjavascriptcallbacks":
                        // Start and stop share one handler, and only the flag differs between
                        // them.
                        this.HandleEvaluateJavascript(query, true);
                        break;

                    case "stopjavascriptcallbacks":
                        this.HandleEvaluateJavascript(query, false);
                        break;

                    case "trashchat":
                    case "trashjournalitem":
                    case "trashjournalitemfromdetail":
                    case "trashmeeting":
                        // The host is passed through because it chooses the dialog texts and
                        // decides whether a successful delete pops to the root.
                        task = this.ExecuteTrashJournalItem(host, query);
                        break;

                    case "updatechatactivespeaker":
                        this.ExecuteUpdateChatActiveSpeaker(query);
                        break;

                    case "updatechatcontacts":
                        this.ExecuteUpdateChatContacts(query);
                        break;

                    case "updatechatenabled":
                        // The type argument picks which kind of open view receives the enabled
                        // state: the chat view here, and the chat details view in the next case.
                        this.ExecuteUpdateChatEnabled<ViewChat>(query);
                        break;

                    case "updatechatenableddetails":
                        this.ExecuteUpdateChatEnabled<ViewChatDetails>(query);
                        break;

                    case "updatechatid":
                        this.ExecuteUpdateChatId(query);
                        break;

                    case "updatechatmediastatusspeech":
                        this.ExecuteUpdateChatMediaStatusSpeech(query);
                        break;

                    case "updatesettings":
                        this.ExecuteUpdateSettings(query);
                        break;

                    case "updatestatemembers":
                        this.ExecuteUpdateStateMembers(query);
                        break;

                    case "viewchat":
                        ExecuteViewChat(query);
                        break;

                    case "viewchatattachment":
                        NavigationManager.Instance.DisplayViewChatAttachment(query);
                        break;

                    case "viewchatdetails":
                        NavigationManager.Instance.DisplayViewChatDetails();
                        break;

                    case "viewcontact":
                        NavigationManager.Instance.DisplayViewContact(query);
                        break;

                    case "viewcontactfromchat":
                        NavigationManager.Instance.DisplayViewContact(query, true);
                        break;

                    case "viewhome":
                    case "viewhomefromdetail":
                        // Both home hosts share one handler, which checks the host to decide
                        // whether to pop to the root before selecting the tab.
                        this.ExecuteViewHome(host, query);
                        break;

                    case "viewjournalitem":
                        NavigationManager.Instance.DisplayViewJournalItem(query);
                        break;
                        
                    case "viewjournalitemmessage":
                        ExecuteViewJournalItemMessage(query);
                        break;

                    case "viewmeeting":
                        this.ExecuteViewMeeting(query);
                        break;

                    case "viewmembers":
                        this.ExecuteViewMembers();
                        break;

                    // The new chat opens first, and the page that sent the command is then removed
                    // from the navigation stack on the UI thread. It is captured beforehand
                    // because CurrentView changes once the chat is shown.
                    case "viewnewchat":
                        currentView = NavigationManager.Instance.CurrentView;

                        // TaskScheduler.FromCurrentSynchronizationContext needs a synchronization
                        // context on the calling thread, such as the UI thread's. Without one it
                        // throws, and that exception is caught by Execute's catch.
                        NavigationManager.Instance.DisplayViewChat(query).
                            ContinueWith(t => NavigationManager.Instance.RemovePage(currentView), TaskScheduler.FromCurrentSynchronizationContext());
                        
                        break;

                    case "viewnewmeeting":
                        currentView = NavigationManager.Instance.CurrentView;

                        // Works like viewnewchat, except that true is passed as the second
                        // argument to DisplayViewChat. The sending page is removed the same way
                        // afterwards.
                        NavigationManager.Instance.DisplayViewChat(query, true).
                            ContinueWith(t => NavigationManager.Instance.RemovePage(currentView), TaskScheduler.FromCurrentSynchronizationContext());
                        
                        break;

                    case "viewpresence":
                        NavigationManager.Instance.DisplayViewPresence(false);
                        break;

                    case "webviewinitialized":
                        this.ExecuteWebViewInitialized(query);
                        break;

                    case "viewreminder":
                        this.ExecuteViewReminder(query);
                        break;

                    case "createreminder":
                        
                        this.ExecuteCreateReminder(query);
                        break;

                    case "trashreminder":
                        // Deleting a reminder asks for confirmation first, while the done and
                        // not-done commands below go straight to the platform bridge.
                        task = this.ExecuteDeleteReminder(query);
                        break;

                    case "setreminderdone":
                        task = JSBridgePlatform.SetReminderDone(query);
                        break;
                        
                    case "setremindernotdone":
                        task = JSBridgePlatform.SetReminderNotDone(query);
                        break;

                    case "viewsearchcontacts":
                        NavigationManager.Instance.DisplayViewSearchContacts();
                        break;

                    case "updateremindercontact":
                        this.ExecuteUpdateReminderContact(query);
                        break;

                    case "remindercontactupdated":
                        this.ExecuteReminderContactUpdated(query);
                        break;

                    case "remindersaved":
                        this.ExecuteReminderSaved(query);
                        break;

                    case "setactivetelephonydevice":
                        // The three telephony-device commands are pure pass-throughs: the page
                        // receives whatever Result the platform bridge produces.
                        task = JSBridgePlatform.SetActiveTelephonyDeviceAsync(query);
                        break;

                    case "getactivetelephonydevice":
                        task = JSBridgePlatform.GetActiveTelephonyDeviceAsync();
                        break;

                    case "gettelephonydevices":
                        task = JSBridgePlatform.GetTelephonyDevicesAsync();
                        break;

                    case "opencallforwardings":
                        NavigationManager.Instance.DisplayViewCallForwarding();
                        break;
                        
                    case "getissoftphonesupported":
                        // The task is already completed, because the payload is built
                        // synchronously.
                        task = ExecuteGetIsSoftphoneSupported();
                        break;
                        
                    case "navigatetodiagnosescreen":
                            NavigationManager.Instance.DisplayViewConnectionTest();
                        break;
                        
                    default:
                        // These two hosts are known and deliberately ignored, so they are not
                        // logged as unknown commands. Unknown commands return without any
                        // callback.
                        if (host != "considerapplicationbar" && host != "onservereventhandled")
                        {
                            LogUncategorized.Instance.Write(() => string.Format(
                                                                       "Unknown command \"{0}\". Please consider updating your GarveNix Connect Mobile app and / or GarveNix Connect server.",
                                                                       host));
                        }

                        return;
                }

                // With onExecuteFailed null, a faulted task is neither reported nor logged. A
                // cancelled task reports nothing. Success serializes t.Result to JSON, so a null
                // Result is sent to the page as "null".
                task?.ContinueWith(
                                 t =>
                                 {
                                     if (t.IsFaulted && onExecuteFailed != null)
                                     {
                                         // host and query come from the enclosing method, so the
                                         // log shows which command failed even though this code
                                         // runs later on another thread.
                                         LogUncategorized.Instance.Write(() => string.Format(
                                                                                    "JSBridge.Execute: command failed (app -> container, inside task). host = [{0}], query = [{1}]",
                                                                                    host, query), t.Exception);

                                         // t.Exception is an AggregateException that wraps the
                                         // handler's exception, so the failure callback receives
                                         // the wrapper and not the original exception.
                                         Device.BeginInvokeOnMainThread(() => { onExecuteFailed.Invoke(t.Exception); });
                                     }
                                     else if (!t.IsCanceled && !t.IsFaulted)
                                     {
                                         if (onExecuteSucceeded != null)
                                         {
                                             // t.Result is read only when the task is not faulted,
                                             // so it never rethrows here.
                                             Device.BeginInvokeOnMainThread(() => { onExecuteSucceeded.Invoke(JsonConvert.SerializeObject(t.Result)); });
                                         }
                                     }
                                 });
            }
            catch (Exception ex)
            {
                // Catches errors thrown while decoding, checking the scheme or running a handler
                // synchronously. Errors inside a returned task do not reach here; the continuation
                // above handles those.
                LogUncategorized.Instance.Write(() => "JSBridge.Execute: command failed (app -> container, outside task). host = [" + host + "], query = [" + query + "]", ex);

                if (onExecuteFailed != null)
                {
                    // The failure callback is posted to the main thread, so it runs after Execute
                    // has already returned.
                    Device.BeginInvokeOnMainThread(() => { onExecuteFailed.Invoke(ex); });
                }
                else
                {
                    // With no failure callback, the exception propagates to the caller. Using
                    // "throw ex" resets its stack trace.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// When the softphone is in use, the returned task is always null: every assignment to task
        /// happens inside a callback that runs after this method has already returned. The page
        /// therefore gets no success or failure callback for "dial" in that mode, and any result
        /// from the action sheet is dropped.
        /// </summary>
        Task<Result> DialUsingAppropriateProcess(string query)
        {
            Task<Result> task = null;

            // UseSoftphone chooses between the in-app permission and call-options flow below and
            // handing the number straight to the platform bridge.
            if (VersionInformation.Instance.UseSoftphone())
            {
                if (Device.RuntimePlatform == Device.Android && !Settings.Settings.UserDecidedMicrophonePermissionForAndroid)
                {
                    // On Android the microphone prompt is shown only until the user has decided
                    // once. The custom confirmation must run on the main thread, so this call is
                    // posted there rather than awaited.
                    MainThread.InvokeOnMainThreadAsync(async () =>
                      {

                      // The current status is checked before any prompt, so a user who has already
                      // granted access goes straight to the call options.
                      PermissionStatus permissionStatus = await PermissionManager.Instance.CheckPermissionAsync(GarveNixPermission.Microphone);

                      if (permissionStatus != PermissionStatus.Granted)
                      {
                          var cont = await PermissionManager.Instance.ShowCustomConfirmation(GarveNixPermission.Microphone, false);

                          if (cont)
                          {
                              // The dial only goes ahead if the request succeeds. If the user
                              // declines the confirmation or the request fails, nothing is
                              // dialled, and no error reaches the page.
                              await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Microphone, false).ContinueWith(permissionStatusTask =>
                              {

                                  if (permissionStatusTask.Result)
                                  {
                                      // Only this first-decision path refreshes the device error
                                      // message after a grant; the other paths go straight to the
                                      // call options.
                                      TelephonyDeviceManager.Instance.UpdateErrorMsgIfNecessary(true);
                                      task = DisplayCallOptionsActionSheetIfNecessary(query);
                                  }
                              });
                          }

                          // This is set whether or not the user agreed, so later dials take the
                          // other branch and ask through RequestPermissionAsync with its second
                          // argument true.
                          Settings.Settings.UserDecidedMicrophonePermissionForAndroid = true;
                      }
                      else
                      {
                          // Permission is already granted here, so the call options follow with no
                          // prompt. The decision flag is not set in this branch, so the next dial
                          // on Android takes this path again.
                          task = DisplayCallOptionsActionSheetIfNecessary(query);
                      }
                      });
                }
                else
                {
                    // This branch covers iOS and any Android launch after the first decision.
                    // Dialling continues only once the request reports success.
                    PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Microphone, true).ContinueWith(permissionStatusTask =>
                    {

                        if (permissionStatusTask.Result)
                        {
                            task = DisplayCallOptionsActionSheetIfNecessary(query);
                        }

                    });
                }
                
            }
            else
            {
                // Without a softphone, dialling is left entirely to the platform bridge, and its
                // task is returned so the page receives the result.
                task = JSBridgePlatform.Dial(query);
            }

            return task;
        }

        void ExecuteRequestCallServiceState()
        {
            // Sends the current call service state to the page on request, through the same method
            // that reports state changes.
            NotifyCallServiceStateChangeToWebView(CallService.Instance.CurrentState);
        }

        /// <summary>
        /// While the softphone call options are turned off, the dial button is forced to Disabled
        /// on iOS 12 or earlier and on Android 9 or earlier. In every other case the button state
        /// follows the call service state.
        /// </summary>
        public void NotifyCallServiceStateChangeToWebView(global::SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.MultiState state)
        {
            LogSoftphone.Instance.Info2($"CallService.Instance.CurrentState:{state}");


            if( ! Settings.Settings.ShouldDisplaySoftphoneCallOptions)
            {
                // Example: Android with Version.Major 9 gets Disabled, while Android 10 falls
                // through to the converted state. iOS 12 is disabled and iOS 13 is not. The
                // version check runs only while the call-options setting is off.
                if ((DeviceInfo.Platform.Equals(DevicePlatform.iOS) && DeviceInfo.Version.Major <= 12) ||
                    (DeviceInfo.Platform.Equals(DevicePlatform.Android) && DeviceInfo.Version.Major <= 9))
                {
                    SetDialButtonState(DialpadCallButtonState.Disabled);
                    return;
                }
             }
            
            // JSBridgeConverter turns the call service state into the button state that is sent to
            // the page.
            SetDialButtonState(JSBridgeConverter.ToDialpadCallButtonState(state));
        }
        
        public void SetDialButtonState(DialpadCallButtonState dialButtonState)
        {
            LogSoftphone.Instance.Info2($"dialpadButtonState:{dialButtonState}");

            // The page receives the state as an integer inside a JSON object, for example
            // {"State":2}, so the enum values must stay in step with the page's own constants.
            NavigationManager.Instance.EvaluateJavascript(
                "onCallServiceMultiStateChanged", new string[]
                    {
                        JsonConvert.SerializeObject(
                            new
                            {
                                State = (int)dialButtonState
                            })
                    }
                );
        }

        /// <summary>
        /// Reports support as false when CallService.Instance is null rather than failing. The
        /// payload is a JSON string nested inside the Result.
        /// </summary>
        Task<Result> ExecuteGetIsSoftphoneSupported()
        {
            // Example payload: {"RuntimePlatform":"Android","IsSoftphoneSupported":false}.
            var isSoftphoneSupportedToJs = new
            {
                RuntimePlatform = Device.RuntimePlatform,
                IsSoftphoneSupported = CallService.Instance?.IsSoftphoneSupported ?? false
            };

            // Wrapped in an already completed task, so this command follows the same Execute path
            // as the asynchronous ones.
            return Task.FromResult(new Result(
                                       ResultTypes.Success,
                                       JsonConvert.SerializeObject(isSoftphoneSupportedToJs),
                                       "GetIsSoftphoneSupported"
                                       ));
        }

        /// <summary>
        /// If a call is already in progress, this method hangs up instead of dialling, so one
        /// command toggles between dialling and disconnecting. Success is reported in both cases.
        /// </summary>
        async Task<Result> ExecuteDialSoftphone(string query)
        {
            
            try
            {
                // Only the last three digits go to the log, which keeps the full number out of it.
                // For "0891234567" this logs "567"; a number shorter than three characters is
                // logged whole.
                var last3digits = query?.Substring(Math.Max(0, query.Length-3));
                // The log line sits inside the try. A null CallService.Instance therefore throws
                // here and ends in the catch below as a SoftphoneDialFailed result.
                LogSoftphone.Instance.Info2($"state:{CallService.Instance.CurrentState}, number:{last3digits}");

                // Any state other than IDLE counts as busy, so a second dial command during an
                // active call disconnects it instead of dialling.
                if (CallService.Instance.CurrentState != global::SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.MultiState.IDLE)
                {
                    CallService.Instance.TryToDisconnectSingleCall();
                }
                else
                {
                    CallService.Instance.Dial(query);
                }

                // Success is returned as soon as Dial or TryToDisconnectSingleCall returns without
                // throwing; it says nothing about whether a call connected.
                return new Result
                {
                       ResultCode = ResultCodes.Success,
                       ResultType = ResultTypes.Success
                };
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
                // The exception is shown to the user and also turned into a failed result. It is
                // never rethrown, so the caller's task is not faulted.
                await ReportExceptionToUser(e);
                return new Result
                {
                        ResultCode = ResultCodes.SoftphoneDialFailed,
                        ResultType = ResultTypes.Failure
                };
            }
        }

        /// <summary>
        /// The query is a JSON object of string values taken from the active device. Keys read here
        /// are displayName, state, type and phoneNumber. A missing or empty phoneNumber makes the
        /// method return null, and so does the case where no action sheet is shown and the device
        /// is not usable.
        /// </summary>
        Task<Result> DisplayCallOptionsActionSheetIfNecessary(string jsonString)
        {
            // Every value must be a JSON string or a primitive that Json.NET can convert to one; a
            // nested object or array makes the deserialization throw.
            var values =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);

            var isUsableDevice = false;

            // Either branch below completes this on the main thread, with the dial's result or
            // with its exception.
            var taskCompletionSource = new TaskCompletionSource<Result>();

            // A device counts as usable only when it has a display name and its state is "0". A
            // type of "64" (softphone) also requires the call service to report softphone support.
            if (values.TryGetValue("displayName", out var displayname) && values.TryGetValue("state", out var state) && string.Equals(state, "0"))
            {
                // Example: {"displayName":"Desk","state":"0","type":"1","phoneNumber":"100"} is
                // usable. The same input with type "64" is usable only when softphone support is
                // reported, and state "1" is never usable because the first check fails.
                if (!values.TryGetValue("type", out var type) || !string.Equals(type, "64") || (CallService.Instance?.IsSoftphoneSupported ?? false))
                {
                    isUsableDevice = true;
                }
            }

            if (values.TryGetValue("phoneNumber", out var phoneNumber) && !string.IsNullOrEmpty(phoneNumber))
            {

                // Computed once and used by whichever call path runs, so the dial goes to the
                // softphone only for type "64".
                var telephoneDeviceType = GetTelephonyDeviceType(values);


                // Setting on: the user picks from an action sheet. The device entry appears only
                // if the device is usable, and the direct-call entry always appears. Setting off:
                // the usable device is dialled at once, with no prompt.
                if (Settings.Settings.ShouldDisplaySoftphoneCallOptions)
                {
                    // Example: a usable device named "Desk" gives the buttons "Desk" and the
                    // direct-call title, plus Cancel. An unusable device leaves only the
                    // direct-call title and Cancel.
                    var buttons = new List<string>();

                    if (isUsableDevice)
                    {
                        buttons.Add(displayname);
                    }

                    buttons.Add(DirectCallButtonTitle);

                    // The sheet must be shown from the main thread. It is called on CurrentView,
                    // so whichever page is on top hosts it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // DisplayActionSheet returns the title of the button pressed. That title
                        // is compared to DirectCallButtonTitle and Texts.Cancel to decide what to
                        // do, so the button texts must stay unique.
                        NavigationManager.Instance.CurrentView.DisplayActionSheet(Texts.ActionSheetCallSetup_Title, Texts.Cancel, null, buttons.ToArray())
                            .ContinueWith(buttonPressedTask =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    try
                                    {
                                        // buttonPressedTask.Result is the title of the pressed
                                        // button. A null or empty title is handled like Cancel in
                                        // CallBasedOnUserChoice, and the result is null.
                                        taskCompletionSource.SetResult(await CallBasedOnUserChoice(telephoneDeviceType, phoneNumber, buttonPressedTask.Result));
                                    }
                                    catch (Exception e)
                                    {
                                        taskCompletionSource.SetException(e);
                                    }
                                });

                                // The completion source's task is returned only from inside the
                                // continuation, not to the caller. In this branch the method
                                // itself falls through and returns null.
                                return taskCompletionSource.Task;
                            });
                    });
                }
                else
                {
                    // With the setting off and no usable device, nothing is dialled, and the
                    // method falls through to return null.
                    if (isUsableDevice)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                taskCompletionSource.SetResult(await CallDirectlyUsingAppropriateCallingMethod(telephoneDeviceType, phoneNumber));
                            }
                            catch (Exception e)
                            {
                                taskCompletionSource.SetException(e);
                            }
                        });

                        // Here the completion source's task is returned, and it completes once the
                        // dial finishes on the main thread.
                        return taskCompletionSource.Task;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the call is cancelled or dismissed, and also after a direct call, so
        /// callers must expect a null result.
        /// </summary>
        async Task<Result> CallBasedOnUserChoice(TelephonyDeviceType telephoneDeviceType, string phoneNumber, string buttonPressed)
        {
            Result returnResult = null;

            // Checked before anything else, so picking the direct-call button always dials through
            // the system's tel: handler, whatever the device type.
            if (string.Equals(buttonPressed, DirectCallButtonTitle))
            {
                // A direct call leaves returnResult null. MakeDirectCall only logs its own
                // failures, so the caller sees null whether or not the dialler opened.
                await MakeDirectCall(phoneNumber);
            }
            else if (string.IsNullOrEmpty(buttonPressed) || string.Equals(buttonPressed, Texts.Cancel))
            {
                returnResult = null;
            }
            else if (telephoneDeviceType == TelephonyDeviceType.Softphone)
            {
                // Any title other than the direct-call and cancel titles is taken as the device
                // button, so the device type, not the title, chooses between softphone and active
                // device.
                returnResult = await ExecuteDialSoftphone(phoneNumber);
            }
            else // buttonPressed is the active default device's name (i.e. deskphone/Oxygen call)
            {
                returnResult = await JSBridgePlatform.DialActiveDevice(phoneNumber);
            }

            return returnResult;
        }

        /// <summary>
        /// Routes the call the same way as CallBasedOnUserChoice but without a pressed button; it
        /// is used when the call options are not shown.
        /// </summary>
        async Task<Result> CallDirectlyUsingAppropriateCallingMethod(TelephonyDeviceType telephoneDeviceType, string phoneNumber)
        {
            Result returnResult = null;

            // Any type other than softphone, including the Unknown default from
            // GetTelephonyDeviceType, goes to DialActiveDevice.
            if (telephoneDeviceType == TelephonyDeviceType.Softphone)
            {
                returnResult = await ExecuteDialSoftphone(phoneNumber);
            }
            else // buttonPressed is the active default device's name (i.e. deskphone/Oxygen call)
            {
                returnResult = await JSBridgePlatform.DialActiveDevice(phoneNumber);
            }

            return returnResult;
        }

        /// <summary>
        /// Opens the platform dialler with a tel: URI. Failures are only logged, never passed to
        /// the caller. If the number contains characters that are not valid in a URI, the Uri
        /// constructor throws before the try block.
        /// </summary>
        static async Task MakeDirectCall(string phoneNumber)
        {
            var uri = new Uri($"tel:{phoneNumber}");
            try
            {
                // Launcher.OpenAsync hands the tel: URI to whatever the system has registered for
                // that scheme.
                await Xamarin.Essentials.Launcher.OpenAsync(uri);
            }
            catch (Exception e)
            {
                // Only the message text is logged, at info level, without the stack trace.
                LogSoftphone.Instance.Info2(e.Message);
            }
        }

        /// <summary>
        /// Maps the "type" string to a device type. Anything other than "64" or "1", or a missing
        /// type, gives Unknown, which later counts as "not softphone".
        /// </summary>
        static TelephonyDeviceType GetTelephonyDeviceType(Dictionary<string, string> values)
        {
            // Matching is exact: "64" gives Softphone and "1" gives Office, so variants such as "
            // 64" or "064" stay Unknown.
            var telephoneDeviceType = TelephonyDeviceType.Unknown;

            if (values.TryGetValue("type", out var t))
            {
                switch (t)
                {
                    case "64": //TelephonyDeviceType_Softphone - not exposed to javascript
                        telephoneDeviceType = TelephonyDeviceType.Softphone;
                        break;

                    case "1":
                        telephoneDeviceType = TelephonyDeviceType.Office;
                        break;
                }
            }

            return telephoneDeviceType;
        }

        /// <summary>
        /// An exception whose Data contains the "NoError" key is treated as a message for the user
        /// and shown as it is. Any other exception is shown prefixed with "FAILED:" and the name of
        /// the calling method.
        /// </summary>
        async Task ReportExceptionToUser(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
        {
            // Only the presence of the key is checked; its value is ignored. Example: an exception
            // with message "Busy" raised in ExecuteDialSoftphone, without the key, shows "FAILED:
            // ExecuteDialSoftphone / Busy", because the caller's name is filled in automatically.
            if (ex.Data?.Contains("NoError")??false)
            {
                await NavigationManager.Instance.DisplayAlert(Texts.App, ex.Message, Texts.OK);
            }
            else
            {
                await NavigationManager.Instance.DisplayAlert(Texts.App, "FAILED: " + callerMemberName + " / " + ex.Message, Texts.OK);
            }
        }


        #region ExecuteCommand

        Task<Result> ExecuteAddPhoneNumber(string query)
        {
            // ContinueWith runs whether the sheet's task succeeds, faults or is cancelled, so this
            // command always reports Success to the page.
            return NavigationManager.Instance.DisplayActionSheetAddPhoneNumber(query).
                                     ContinueWith(t => { return new Result(ResultTypes.Success); });
        }

        async void ExecuteCloseView()
        {
            // A modal view is closed with PopModalAsync and any other view with PopAsync, so the
            // command works for both kinds of page.
            if (NavigationManager.Instance.IsModalView)
            {
                await NavigationManager.Instance.PopModalAsync(true);
            }
            else
            {
                await NavigationManager.Instance.PopAsync();
            }
        }

        /// <summary>
        /// The view is closed before the toast is shown, so the toast appears on the page
        /// underneath. IsNewReminder chooses between the created and saved texts.
        /// </summary>
        async void ExecuteReminderSaved(string query)
        {
            // A missing IsNewReminder key reads as false and selects the saved text rather than
            // the created text.
            var values = JObject.Parse(query);

            var isNewReminder = values.Value<bool>("IsNewReminder");
            
            var message = isNewReminder ? Texts.ReminderCreated : Texts.ReminderSaved;

            if (NavigationManager.Instance.IsModalView)
            {
                await NavigationManager.Instance.PopModalAsync(true);
            }
            else
            {
                await NavigationManager.Instance.PopAsync();
            }

            // The toast lasts 3000 ms, that is three seconds, and appears on whichever page
            // receives the JavaScript call after the pop.
            NavigationManager.Instance.EvaluateJavascript(
                "$.app.showToastMessage", new string[]
                {
                    JsonConvert.SerializeObject(
                        new
                        {
                            Message = message,
                            MilliSecondsDuration = 3000
                        })
                });
        }
        


        void ExecuteCopyChatMessage(string query)
        {
           // The decoded query goes onto the clipboard unchanged.
           Clipboard.Instance.String = query;
        }
        
        /// <summary>
        /// Strips the first dash-separated segment to get the CardDAV ID, for example "x-1234-ab"
        /// becomes "1234-ab". A query with no dash yields an empty string.
        /// </summary>
        Task<Result> ExecuteGetContact(string query)
        {
            var cardDavId =
                string.Join("-",
                            query.Split('-').
                                  Skip(1));

            return JSBridgePlatform.GetContact(cardDavId);
        }

        void ExecuteLog(string query)
        {
            // The message is passed as a lambda, so the logger decides whether and when the query
            // text is read.
            LogUncategorized.Instance.Write(() => query);
        }

        /// <summary>
        /// Only the listed keys show an alert. An unknown key returns a null task, so the page
        /// receives no callback.
        /// </summary>
        Task<Result> ExecuteMessage(string query)
        {
            string message = null;

            // Keys must match exactly and in lower case. Any other text leaves message null, and
            // so does an empty query.
            switch (query)
            {
                case "cannotstartgroupchat":
                    message = Texts.AlertCannotStartGroupChat;
                    break;

                case "cannotstartmeeting":
                    message = Texts.AlertCannotStartMeeting;
                    break;
                
                case "cannotaddmembers":
                    message = Texts.AlertCannotAddMembers;
                    break;

                case "commandsucceededdialerrorsendcommand":
                    message = Texts.AlertCommandSucceededDialErrorSendCommand;
                    break;

                case "missingemail":
                    message = Texts.AlertMissingEMail;
                    break;

                case "missinglicensestartchat":
                    message = Texts.AlertMissingLicenseStartChat;
                    break;

                case "missinglicenseviewmeeting":
                    message = Texts.AlertMissingLicenseViewMeeting;
                    break;
            }

            if (string.IsNullOrEmpty(message))
            {
                return null;
            }

            // Success is reported once the alert is dismissed.
            return NavigationManager.Instance.DisplayAlert(Texts.App, message, Texts.OK)
                                    .ContinueWith(t => { return new Result(ResultTypes.Success); });
        }

        /// <summary>
        /// The group-chat menu leaves the chat for either quit text, and also starts a meeting
        /// setup. Errors loading the chat state are logged and shown to the user.
        /// </summary>
        void ExecuteMoreGroupChat(string query)
        {
            // GetChatState reports through two callbacks instead of a task, so both the sheet and
            // the error alert are posted to the main thread from inside them.
            ChatsManager.Instance.GetChatState(query,

                                                conversation =>
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                                                   {
                                                                                       NavigationManager.Instance.DisplayActionSheetGroupChat(conversation).ContinueWith(t =>
                                                                                                                                                                         {
                                                                                                                                                                             // The chosen button title is compared with localized
                                                                                                                                                                             // texts. Setup-meeting starts a meeting from the
                                                                                                                                                                             // same chat ID, and any other title does nothing.
                                                                                                                                                                             if (t.Result.Equals(Texts.ActionSheet_MoreMeeting_QuitMeeting) || t.Result.Equals(Texts.ActionSheet_MoreGroupChat_QuitGroupChat))
                                                                                                                                                                             {
                                                                                                                                                                                 // The conversation's Flags are passed on together
                                                                                                                                                                                 // with the chat ID from the query.
                                                                                                                                                                                 ChatsManager.Instance.QuitGroupChat(query, conversation.Flags);
                                                                                                                                                                             }
                                                                                                                                                                             else if (t.Result.Equals(Texts.ActionSheet_MoreGroupChat_SetupMeeting))
                                                                                                                                                                             {
                                                                                                                                                                                 ChatsManager.Instance.SetupMeeting(query);
                                                                                                                                                                             }
                                                                                                                                                                         });
                                                                                   });
                                                },

                                                exception =>
                                                {
                                                    LogUncategorized.Instance.Write(() => "JSBridge.ExecuteMoreGroupChat: GetChatState failed. query = [" + query + "]", exception);

                                                    Device.BeginInvokeOnMainThread(async () =>
                                                                                   {
                                                                                       await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertGetChatStateFailed, Texts.OK);
                                                                                   });
                                                });
        }

        /// <summary>
        /// Matches the signatures of GetMeetingState and GetMeeting, so either can be chosen at run
        /// time without changing the callbacks passed to it.
        /// </summary>
        delegate void GetMeeting(string id, Action<Conversation> onGetMeetingSucceeded, Action<Exception> onGetMeetingFailed);

        /// <summary>
        /// Newer servers supply the meeting state through GetMeetingState, and older ones fall back
        /// to GetMeeting. Both share the GetMeeting delegate signature.
        /// </summary>
        void ExecuteMoreMeeting(string query)
        {
            GetMeeting getMeeting = null;

            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
            {
                getMeeting = MeetingsManager.Instance.GetMeetingState;
            }
            else
            {
                getMeeting = MeetingsManager.Instance.GetMeeting;
            }

            getMeeting(query,
                                     conversation =>
                                     {
                                         Device.BeginInvokeOnMainThread(() =>
                                         {
                                             // The sheet is built from conversation.Meeting. Leave
                                             // and quit each ask for confirmation before acting,
                                             // and any other button does nothing.
                                             NavigationManager.Instance.DisplayActionSheetMeeting(conversation.Meeting).ContinueWith(t =>
                                                                                                                                      {
                                                                                                                                          if (t.Result.Equals(Texts.ActionSheet_MoreMeeting_LeaveMeeting))
                                                                                                                                          {
                                                                                                                                              Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                              {
                                                                                                                                                  // A true result, from the Leave button, starts the
                                                                                                                                                  // leave request; false does nothing further.
                                                                                                                                                  if (await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.LeaveMeeting, Texts.Leave, Texts.Cancel))
                                                                                                                                                  {
                                                                                                                                                      // Success and failure each end in an alert on the
                                                                                                                                                      // main thread, and a failure is also logged with the
                                                                                                                                                      // query.
                                                                                                                                                      MeetingsManager.Instance.LeaveMeeting(query, () =>
                                                                                                                                                                                                   {
                                                                                                                                                                                                       Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                                                                                           {
                                                                                                                                                                                                           await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.LeaveMeetingSucceeded, Texts.OK);
                                                                                                                                                                                                           });
                                                                                                                                                                                                   },

                                                                                                                                                                                                   exception =>
                                                                                                                                                                                                   {
                                                                                                                                                                                                       LogUncategorized.Instance.Write(() => string.Format(
                                                                                                                                                                                                                                                  "JSBridge.ExecuteMoreMeeting: LeaveMeeting failed. query = [{0}]",
                                                                                                                                                                                                                                                  query), exception);
                                                                                                                                                                                                       Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                                                                                                                      {
                                                                                                                                                                                                                                      await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.LeaveMeetingFailed, Texts.OK);
                                                                                                                                                                                                                                      });
                                                                                                                                                                                                   });
                                                                                                                                                  }
                                                                                                                                              });
                                                                                                                                          }
                                                                                                                                          else if (t.Result.Equals(Texts.ActionSheet_MoreMeeting_QuitMeeting))
                                                                                                                                          {
                                                                                                                                              Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                              {
                                                                                                                                                  // Quit follows the same confirm, act and alert steps
                                                                                                                                                  // as leave, with its own texts.
                                                                                                                                                  if (await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.QuitMeeting, Texts.Quit, Texts.Cancel))
                                                                                                                                                  {
                                                                                                                                                      MeetingsManager.Instance.QuitMeeting(query,
                                                                                                                                                                                           () =>
                                                                                                                                                                                           {
                                                                                                                                                                                               Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                                                                                 {
                                                                                                                                                                                                 await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.QuitMeetingSucceeded, Texts.OK);
                                                                                                                                                                                                 });
                                                                                                                                                                                           },
                                                                                                                                                                                           exception =>
                                                                                                                                                                                           {
                                                                                                                                                                                               LogUncategorized.Instance.Write(() => "JSBridge.ExecuteMoreMeeting: QuitMeeting failed. query = [" + query + "]", exception);
                                                                                                                                                                                               Device.BeginInvokeOnMainThread(async () =>
                                                                                                                                                                                                {
                                                                                                                                                                                                await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.QuitMeetingFailed, Texts.OK);
                                                                                                                                                                                                });
                                                                                                                                                                                           });
                                                                                                                                                  }
                                                                                                                                              });
                                                                                                                                          }
                                                                                                                                      });
                                         });
                                     },

                                     exception =>
                                     {
                                         // If the meeting cannot be loaded, no sheet is shown; the
                                         // error is logged and an alert tells the user.
                                         LogUncategorized.Instance.Write(() => "JSBridge.ExecuteMoreMeeting: GetMeeting failed. query = [" + query + "]", exception);

                                         Device.BeginInvokeOnMainThread(async () =>
                                                                        {
                                                                            await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertGetMeetingFailed, Texts.OK);
                                                                        });
                                     });
        }

        /// <summary>
        /// Only notifications of type "SetupMeeting" are shown. The creator's name is used in the
        /// text when it is present.
        /// </summary>
        void ExecuteNotification(string query)
        {
            var values = JObject.Parse(query);

            if (values.Value<string>("Type") == "SetupMeeting")
            {
                var meetingCreator = values.Value<string>("MeetingCreator");
                // A null, empty or whitespace creator selects the text without a creator;
                // otherwise the name fills the format placeholder.
                var body = string.IsNullOrWhiteSpace(meetingCreator) ? Texts.Notification_SetupMeeting_MeetingCreator : string.Format(Texts.Notification_SetupMeeting, meetingCreator);

                // The notification has an empty title, and only the body carries text.
                LocalNotifications.LocalNotifications.Instance.ShowNotification(string.Empty,
                                                             body);
            }
        }

        void ExecuteOpenUrl(string query)
        {
            // The query is the URL as it stands, not JSON.
            MessagingCenter.Send<IJSBridge, string>(this, Messages.MESSAGE_OPENURL, query.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) ? query : "http://" + query);
        }

        void ExecutePastePhoneNumber()
        {
            // An empty clipboard leaves the dial pad untouched and sends nothing.
            if (!Clipboard.Instance.HasStrings)
            {
                return;
            }
            // The clipboard text goes to the Home tab's dial pad with the last argument false,
            // where ExecuteViewHome passes true.
            NavigationManager.Instance.EvaluateJavascript("$.app.dialpad.setPhoneNumber", new string[] { Clipboard.Instance.String }, Tabs.Home, false);
        }

        /// <summary>
        /// ContactId is in the form "prefix-rest". The first dash-separated segment is dropped, and
        /// any further dashes in the rest are kept, so "c-ab-12" becomes "ab-12".
        /// </summary>
        Task<Result> ExecuteRemoveMember(string query)
        {
            var values = JObject.Parse(query);
            var contactId = string.Join("-", values.Value<string>("ContactId").Split('-').Skip(1));
            var conversationId = values.Value<string>("ConversationId");
            var displayName = values.Value<string>("DisplayName");

            return NavigationManager.Instance.DisplayAlert(Texts.App, string.Format(Texts.Conversation_RemoveMember, displayName), Texts.Conversation_RemoveMemberAccept, Texts.Cancel).
                                     ContinueWith(
                                                  t =>
                                                  {
                                                      // Declining the confirmation is reported to the page
                                                      // as a RemoveMemberCanceled failure, not as success.
                                                      if (!t.Result)
                                                      {
                                                          return new Result(ResultTypes.Failure, ResultCodes.RemoveMemberCanceled, null, "RemoveMemberCanceled");
                                                      }

                                                      // The platform call is waited on synchronously
                                                      // inside the continuation, and its result is
                                                      // returned unchanged whether or not it succeeded.
                                                      var removeMemberResult = JSBridgePlatform.RemoveMember(contactId, conversationId).Result;

                                                      if (removeMemberResult.ResultType != ResultTypes.Success)
                                                      {
                                                          // The failure alert is posted, not awaited, so the
                                                          // page receives the failed result without waiting
                                                          // for the user to close the alert.
                                                          Device.BeginInvokeOnMainThread(async () => {
                                                              await NavigationManager.Instance.DisplayAlert(
                                                                  Texts.App,
                                                                  string.Format(Texts.Conversation_RemoveMemberFailed, displayName),
                                                                  Texts.OK);
                                                          });
                                                      }

                                                      return removeMemberResult;
                                                  });
        }

        void ExecuteScrollEnabled(string query)
        {
            bool value;

            // bool.TryParse ignores case and surrounding whitespace, so "True" and " false " both
            // work; any other text sends nothing.
            if (bool.TryParse(query, out value))
            {
                MessagingCenter.Send<IJSBridge, bool>(this, Messages.MESSAGE_SCROLLENABLED, value);
            }
        }

        /// <summary>
        /// Follows the same pattern as ExecuteRemoveMember: the ID prefix is stripped, the user
        /// confirms, the change is applied, and an alert is shown only on failure.
        /// </summary>
        Task<Result> ExecuteSetRoleModerator(string query)
        {
            var values = JObject.Parse(query);
            var contactId = string.Join("-", values.Value<string>("ContactId").Split('-').Skip(1));
            var conversationId = values.Value<string>("ConversationId");
            var displayName = values.Value<string>("DisplayName");
            
            return NavigationManager.Instance.DisplayAlert(Texts.App, 
                                                           string.Format(Texts.Conversation_SetRoleModerator, displayName), 
                                                           Texts.Conversation_SetRoleModeratorAccept, 
                                                           Texts.Cancel).
                ContinueWith(
                             t =>
                             {
                                 // Declining returns a SetRoleModeratorCanceled failure to the
                                 // page, and the platform is not called.
                                 if (!t.Result)
                                 {
                                     return new Result(ResultTypes.Failure, ResultCodes.SetRoleModeratorCanceled, null, "SetRoleModeratorCanceled");
                                 }

                                 // This blocks the continuation until the role change returns.
                                 var setRoleModeratorResult = JSBridgePlatform.SetRoleModerator(contactId, conversationId).Result;

                                 if (setRoleModeratorResult.ResultType != ResultTypes.Success)
                                 {
                                     Device.BeginInvokeOnMainThread(async () => {
                                         await NavigationManager.Instance.DisplayAlert(
                                             Texts.App,
                                             string.Format(Texts.Conversation_SetRoleModeratorFailed, displayName),
                                             Texts.OK);
                                     });
                                 }

                                 return setRoleModeratorResult;
                             });
        }

        /// <summary>
        /// Setting actions visible turns off the menu swipe, and hiding them turns it back on. The
        /// command is ignored on detail views.
        /// </summary>
        void ExecuteSetActionsVisible(string query)
        {
            bool value;

            // Example: "true" on a non-detail view turns swiping off, and "false" turns it back
            // on. Unparseable text, or a detail view, changes nothing.
            if (bool.TryParse(query, out value) && !NavigationManager.Instance.IsDetailView)
            {
                NavigationManager.Instance.SetMenuSwipe(!value);
            }
        }
        
        void ExecuteSetAudioInactive()
        {
            // When no Audio instance exists, the command does nothing.
            if (Audio.Instance != null)
            {
                LogSoftphone.Instance.Info2($"Set Audio to inactive");

                Audio.Instance.SetInactive();
            }
        }

        /// <summary>
        /// On Android the user chooses between copy and share, and dismissing the sheet leaves
        /// Unknown, so nothing is sent. Every other platform always shares.
        /// </summary>
        async void ExecuteShareMeetingInfo(string query)
        {
            ShareActions shareAction = ShareActions.Unknown;

            if (Device.RuntimePlatform.Equals("Android"))
            {
                // The sheet returns the chosen title, which is matched against the copy and share
                // texts; any other title keeps Unknown.
                var selectedShareAction = await NavigationManager.Instance.DisplayActionSheetShareActionsText();

                if (selectedShareAction == Texts.ActionSheet_MoreShareAction_Copy)
                {
                    shareAction = ShareActions.Copy;
                }
                else if (selectedShareAction == Texts.ActionSheet_MoreShareAction_Share)
                {
                    shareAction = ShareActions.Share;
                }
            }
            else
            {
                shareAction = ShareActions.Share;
            }

            if (shareAction != ShareActions.Unknown)
            {
                // MeetingInfoDialInNumbers must be present in the JSON. A missing array makes
                // Select throw, which is unhandled in this async void method.
                var values = JObject.Parse(query);

                // showDialInId and showWebMeetingUrlForMember keep their defaults, true and false.
                // A Member text therefore includes the dial-in ID when present but leaves out the
                // web URL. Missing string keys read as null and missing bool keys as false.
                var text = CreateSharedMeetingInfo(values.Value<string>("MeetingDate"),
                                                   values.Value<string>("MeetingOrganizer"),
                                                   values.Value<string>("MeetingSubject"),
                                                   values.Value<bool>("MeetingInfoIsModerator"), 
                                                   values.Value<bool>("MeetingInfoIsDialInEnabled"), 
                                                   values.Value<bool>("MeetingInfoIsWebMeetingEnabled"),
                                                   values.Value<string>("MeetingInfoDialInId"),
                                                   values.Value<string>("MeetingInfoDialInNumber"), 
                                                   values.Value<JArray>("MeetingInfoDialInNumbers").Select(d => new MeetingInfoDialInNumber { DialInNumber = d.Value<string>("DialInNumber"), Language = d.Value<string>("Language") }).ToList(), 
                                                   values.Value<string>("MeetingInfoMeetingId"), 
                                                   values.Value<string>("MeetingInfoMemberPIN"),
                                                   values.Value<string>("MeetingInfoModeratorPIN"), 
                                                   values.Value<string>("MeetingInfoWebMeetingUrl"),
                                                   values.Value<string>("Type"));

                // The action and the text travel together as a tuple, and the subscriber for
                // MESSAGE_SHAREMEETINGINFO performs the copy or share.
                MessagingCenter.Send<IJSBridge, Tuple<ShareActions, string>>(this, Messages.MESSAGE_SHAREMEETINGINFO, Tuple.Create(shareAction, text));
            }
        }

        /// <summary>
        /// The host decides the confirmation and failure texts: "trashchat" uses the chat texts,
        /// the two journal-item hosts use the journal texts, and anything else uses the meeting
        /// texts. Declining gives a TrashCanceled failure.
        /// </summary>
        Task<Result> ExecuteTrashJournalItem(string host, string query)
        {
            return NavigationManager.Instance.DisplayAlert(Texts.App, host == "trashchat" ? Texts.TrashChat : host == "trashjournalitem" || host == "trashjournalitemfromdetail" ? Texts.TrashJournalItem : Texts.TrashMeeting, Texts.Trash, Texts.Cancel).
                ContinueWith(
                             t =>
                             {
                                 if (!t.Result)
                                 {
                                     return new Result(ResultTypes.Failure, ResultCodes.TrashCanceled, null, "TrashCanceled");
                                 }

                                 // .Result blocks a thread-pool continuation, not the UI thread,
                                 // because ContinueWith here has no UI scheduler.
                                 var trashJournalItemResult = JSBridgePlatform.TrashJournalItem(query).Result;

                                 if (trashJournalItemResult.ResultType == ResultTypes.Success)
                                 {
                                     // Only deleting from the detail view goes back to the root,
                                     // because the page being shown no longer exists.
                                     if (host == "trashjournalitemfromdetail")
                                     {
                                         Device.BeginInvokeOnMainThread(async () => { await NavigationManager.Instance.PopToRootAsync(); });
                                     }
                                 }
                                 else
                                 {
                                     // On failure the alert uses the same host mapping as the
                                     // confirmation text, and the failed result is still returned
                                     // to the page.
                                     Device.BeginInvokeOnMainThread(async () =>
                                                                    {
                                                                        await NavigationManager.Instance.DisplayAlert(Texts.App, host == "trashchat" ? Texts.TrashChatFailed : host == "trashjournalitem" || host == "trashjournalitemfromdetail" ? Texts.TrashJournalItemFailed : Texts.TrashMeetingFailed,
                                                                                                                       Texts.OK);
                                                                    });
                                 }

                                 return trashJournalItemResult;
                             });
        }

        void ExecuteUpdateChatActiveSpeaker(string query)
        {
            // With no chat view open the update is dropped, and nothing is sent to the page.
            var viewsChat = NavigationManager.Instance.GetExistingViews<ViewChat>();

            // The shown (topmost) chat view is updated.
            if (viewsChat.Any())
            {
                viewsChat.Last().SetActiveSpeaker(query);
            }
        }

        void ExecuteUpdateChatContacts(string query)
        {
            var viewsChat = NavigationManager.Instance.GetExistingViews<ViewChat>();

            if (viewsChat.Any())
            {
                // The query is assigned to Contacts unchanged.
                viewsChat.Last().Contacts = query;
            }
        }

        /// <summary>
        /// The query is "enabled[,isModerator[,isDialInEnabled]]", for example "true,false,true".
        /// The first value must parse as a boolean, and missing or invalid later values are false.
        /// </summary>
        void ExecuteUpdateChatEnabled<T>(string query) where T : Page, IViewSetEnabled
        {
            // Nothing is parsed when no view of type T is open, so malformed text is not noticed
            // in that case.
            var viewsChat = NavigationManager.Instance.GetExistingViews<T>();

            if (!viewsChat.Any())
            {
                return;
            }

            // Example: "true,yes" gives enabled true and isModerator false, because "yes" does not
            // parse. "true" alone leaves both later flags false.
            var parts = query.Split(',');
            bool enabled;

            if (!bool.TryParse(parts[0], out enabled))
            {
                return;
            }

            var isModerator = false;

            if (parts.Length > 1)
            {
                bool.TryParse(parts[1], out isModerator);
            }

            var isDialInEnabled = false;

            if (parts.Length > 2)
            {
                bool.TryParse(parts[2], out isDialInEnabled);
            }

            viewsChat.Last().SetEnabled(enabled, isModerator, isDialInEnabled);
        }
        
        /// <summary>
        /// The query must hold a chat ID and contacts separated by a newline. Without a newline,
        /// indexing [1] throws, and the error is reported through Execute's catch.
        /// </summary>
        void ExecuteUpdateChatId(string query)
        {
            var viewsChat = NavigationManager.Instance.GetExistingViews<ViewChat>();

            if (!viewsChat.Any())
            {
                return;
            }

            // Example: "42\nA;B" gives chatId "42" and contacts "A;B"; anything after a second
            // newline is ignored.
            var chatId = query.Split('\n')[0];
            var contacts = query.Split('\n')[1];

            viewsChat.Last().ChatId = chatId;
            // Besides the view's ID, the new ID and contacts are pushed to the settings of the
            // Chats tab.
            NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                         new[]
                                                         {
                                                             JsonConvert.SerializeObject(new
                                                                                         {
                                                                                             ChatId = chatId,
                                                                                             Contacts = contacts
                                                                                         })
                                                         },
                                                         Tabs.Chats,
                                                         false);
        }
        
        void ExecuteUpdateChatMediaStatusSpeech(string query)
        {
            var viewsChat = NavigationManager.Instance.GetExistingViews<ViewChat>();

            if (viewsChat.Any())
            {
                viewsChat.Last().SetMediaStatusSpeech(query);
            }
        }
        
        /// <summary>
        /// The query must name a Tabs value. The settings update is sent to that tab whatever the
        /// outcome: a failed result or an exception sends only features, licenses and
        /// contact-search settings.
        /// </summary>
        void ExecuteUpdateSettings(string query)
        {
            Tabs tab;

            // Enum.TryParse accepts a tab name, case-sensitively, or a numeric string. Text that
            // matches neither ends the command before any request is sent.
            if (!Enum.TryParse(query, out tab))
            {
                return;
            }

            // No payload is sent. Both the result callback and the exception callback push
            // settings to the tab chosen above.
            EventController.Instance.SendCommand("UpdateSettings", null,

                                                 result =>
                                                 {
                                                     // A non-success code falls back to the minimal
                                                     // settings object that the exception callback also
                                                     // sends.
                                                     if (result.ResultCode != ResultCodes.Success)
                                                     {
                                                         NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                                                                      new[]
                                                                                                      {
                                                                                                          JsonConvert.SerializeObject(new
                                                                                                                                      {
                                                                                                                                          ModelFeatures = App.ModelFeatures,
                                                                                                                                          ModelLicenses = App.ModelLicenses,
                                                                                                                                          SearchContacts = Settings.Settings.SearchContacts
                                                                                                                                      })
                                                                                                      },
                                                                                                      tab,
                                                                                                      false);
                                                     }
                                                     else
                                                     {
                                                         // Which fields go to the page depends on the server
                                                         // version checks, tried in order: ModelAnyDevice
                                                         // sends devices, ModelAnyDeviceStandalone adds the
                                                         // FMC standalone data, and older servers send only
                                                         // the FMC fields.
                                                         var resultData = JObject.Parse(result.ResultData);

                                                         if (VersionInformation.Instance.
                                                                                CheckServiceVersion(ServiceVersions.ModelAnyDevice))
                                                         {
                                                             // ModelAnyDevice is checked first, so a server that
                                                             // passes both checks gets this shape, with Devices
                                                             // and without the FMC fields.
                                                             NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                                                                          new[]
                                                                                                          {
                                                                                                              JsonConvert.SerializeObject(new
                                                                                                                                          {
                                                                                                                                              ContactsLoaded = resultData.Value<bool>("ContactsLoaded"),
                                                                                                                                              Devices = resultData.Value<JArray>("Devices"),
                                                                                                                                              ModelFeatures = App.ModelFeatures,
                                                                                                                                              JournalItemsLoaded = resultData.Value<bool>("JournalItemsLoaded"),
                                                                                                                                              ModelLicenses = App.ModelLicenses,
                                                                                                                                              PatternsLoaded = resultData.Value<bool>("PatternsLoaded"),
                                                                                                                                              SearchContacts = Settings.Settings.SearchContacts,
                                                                                                                                              VDirAdapters = resultData.Value<JArray>("VDirAdapters")
                                                                                                                                          })
                                                                                                          },
                                                                                                          tab,
                                                                                                          false);

                                                         }
                                                         else if (VersionInformation.Instance.
                                                                                     CheckServiceVersion(ServiceVersions.ModelAnyDeviceStandalone))
                                                         {
                                                             // This is the older shape below plus FMCStandalone
                                                             // and FMCStandaloneDevices.
                                                             NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                                                                          new[]
                                                                                                          {
                                                                                                              JsonConvert.SerializeObject(new
                                                                                                                                          {
                                                                                                                                              ContactsLoaded = resultData.Value<bool>("ContactsLoaded"),
                                                                                                                                              ModelFeatures = App.ModelFeatures,
                                                                                                                                              FMCAvailable = resultData.Value<bool>("FMCAvailable"),
                                                                                                                                              FMCDisplayNumber = resultData.Value<string>("FMCDisplayNumber"),
                                                                                                                                              FMCFollowMe = resultData.Value<bool>("FMCFollowMe"),
                                                                                                                                              FMCStandalone = resultData.Value<bool>("FMCStandalone"),
                                                                                                                                              FMCStandaloneDevices = resultData.Value<JArray>("FMCStandaloneDevices"),
                                                                                                                                              JournalItemsLoaded = resultData.Value<bool>("JournalItemsLoaded"),
                                                                                                                                              ModelLicenses = App.ModelLicenses,
                                                                                                                                              PatternsLoaded = resultData.Value<bool>("PatternsLoaded"),
                                                                                                                                              SearchContacts = Settings.Settings.SearchContacts,
                                                                                                                                              VDirAdapters = resultData.Value<JArray>("VDirAdapters")
                                                                                                                                          })
                                                                                                          },
                                                                                                          tab,
                                                                                                          false);
                                                         }
                                                         else
                                                         {
                                                             // Fields missing from ResultData read as false or
                                                             // null here instead of failing.
                                                             NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                                                                          new[]
                                                                                                          {
                                                                                                              JsonConvert.SerializeObject(new
                                                                                                                                          {
                                                                                                                                              ContactsLoaded = resultData.Value<bool>("ContactsLoaded"),
                                                                                                                                              ModelFeatures = App.ModelFeatures,
                                                                                                                                              FMCAvailable = resultData.Value<bool>("FMCAvailable"),
                                                                                                                                              FMCDisplayNumber = resultData.Value<string>("FMCDisplayNumber"),
                                                                                                                                              FMCFollowMe = resultData.Value<bool>("FMCFollowMe"),
                                                                                                                                              JournalItemsLoaded = resultData.Value<bool>("JournalItemsLoaded"),
                                                                                                                                              ModelLicenses = App.ModelLicenses,
                                                                                                                                              PatternsLoaded = resultData.Value<bool>("PatternsLoaded"),
                                                                                                                                              SearchContacts = Settings.Settings.SearchContacts,
                                                                                                                                              VDirAdapters = resultData.Value<JArray>("VDirAdapters")
                                                                                                                                          })
                                                                                                          },
                                                                                                          tab,
                                                                                                          false);
                                                         }
                                                     }
                                                 },

                                                 exception =>
                                                 {
                                                     // An exception gives the same minimal update as a
                                                     // failed result.
                                                     NavigationManager.Instance.EvaluateJavascript("$.app.settings.update",
                                                                                                  new[]
                                                                                                  {
                                                                                                      JsonConvert.SerializeObject(new
                                                                                                                                  {
                                                                                                                                      ModelFeatures = App.ModelFeatures,
                                                                                                                                      ModelLicenses = App.ModelLicenses,
                                                                                                                                      SearchContacts = Settings.Settings.SearchContacts
                                                                                                                                  })
                                                                                                  },
                                                                                                  tab,
                                                                                                  false);
                                                 });
        }

        void ExecuteUpdateStateMembers(string query)
        {
            // Unlike the chat handlers, which use the last open view, this updates the first open
            // members view.
            var viewsMembers = NavigationManager.Instance.GetExistingViews<ViewMembers>();

            if (!viewsMembers.Any())
            {
                return;
            }

            ViewMembersStates state;

            // A query that is neither a ViewMembersStates name nor a number leaves the state
            // unchanged.
            if (Enum.TryParse(query, out state))
            {
                viewsMembers[0].State = state;
            }
        }

        /// <summary>
        /// With ChatSessionId support the query must be "number\nsecond value", and both parts are
        /// passed on; older servers pass the whole query as the number.
        /// </summary>
        void ExecuteViewHome(string host, string query)
        {
            // An empty query skips the dial pad and only changes tab.
            if (query.Length > 0)
            {
                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
                {
                    // Example: "100\nabc" passes "100" and "abc" to the dial-pad function as two
                    // arguments.
                    NavigationManager.Instance.EvaluateJavascript("$.app.dialpad.setPhoneNumber",

                                                                 new[]
                                                                 {
                                                                     query.Split('\n')[0],
                                                                     query.Split('\n')[1]
                                                                 },

                                                                 Tabs.Home,
                                                                 true);
                }
                else
                {
                    NavigationManager.Instance.EvaluateJavascript("$.app.dialpad.setPhoneNumber", new[] { query }, Tabs.Home, true);
                }
            }

            // "viewhomefromdetail" first pops to the root and then selects Home on the UI context;
            // plain "viewhome" only switches tab.
            if (host.Equals("viewhome"))
            {
                NavigationManager.Instance.SelectTab(Tabs.Home);
            }
            else
            {
                // The tab is selected only after popping finishes, on the synchronization context
                // captured when this line runs.
                NavigationManager.Instance.PopToRootAsync().
                                           ContinueWith(t => { NavigationManager.Instance.SelectTab(Tabs.Home); }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        void ExecuteViewJournalItemMessage(string query)
        {
            var values = JObject.Parse(query);

            var id = values.Value<string>("Id");

            ConversationMessageTypes messageType;

            // MessageType is read as an int and parsed by its text, so any number is accepted even
            // if it has no named value. Only Fax opens a view.
            if (!Enum.TryParse(values.Value<int>("MessageType").ToString(), out messageType))
            {
                return;
            }

            // Any other message type is ignored.
            if (messageType == ConversationMessageTypes.Fax)
            {
                NavigationManager.Instance.DisplayViewJournalItemMessageFax(id);
            }
        }

        void ExecuteViewMeeting(string query)
        {
            var values = JObject.Parse(query);

            // GroupId is compared as a string, so "0100" and "100" are different values.
            var callType = values.Value<string>("GroupId");
            var id = values.Value<string>("Id");
            var isActive = values.Value<bool>("IsActive");

            string conferenceDbGuid = null;

            JToken conferenceDbGuidToken;

            // ConferenceDbGuid is optional; when it is absent, null is passed on.
            if (values.TryGetValue("ConferenceDbGuid", out conferenceDbGuidToken))
            {
                conferenceDbGuid = conferenceDbGuidToken.Value<string>();
            }

            // GroupId "0300" always opens the chat view, and "0100" does so only while active. An
            // inactive "0100" opens the meeting view, and other values do nothing.
            if (((callType == "0100") && isActive) || (callType == "0300"))
            {
                NavigationManager.Instance.DisplayViewChat(id, conferenceDbGuid, true);
            }
            else if (callType == "0100")
            {
                NavigationManager.Instance.DisplayViewMeeting(id);
            }
        }
        
        void ExecuteViewChat(string query)
        {
            // A query with no braces is treated as a bare chat ID. Anything containing a brace
            // must be valid JSON.
            if (!query.Contains("{") && !query.Contains("}"))
            {
                // backwards compatibility, ChatId sent
                NavigationManager.Instance.DisplayViewChat(query);
            }
            else
            {
                var values = JObject.Parse(query);

                var id = values.Value<string>("ChatId");
                var conferenceDbGuid = values.Value<string>("ConferenceDbGuid");

                // A missing ChatId or ConferenceDbGuid reads as null and is passed on as null.
                NavigationManager.Instance.DisplayViewChat(id, conferenceDbGuid);
            }
        }

        void ExecuteViewMembers()
        {
            // Only chat and chat-details views show members, and any other view type ignores the
            // command. Each cast relies on CurrentViewType matching the actual CurrentView.
            switch (NavigationManager.Instance.CurrentViewType)
            {
                case ViewTypes.Chat:
                    ((ViewChat)NavigationManager.Instance.CurrentView).DisplayViewMembers();
                    break;

                case ViewTypes.ChatDetails:
                    ((ViewChatDetails)NavigationManager.Instance.CurrentView).DisplayViewMembers();
                    break;
            }
        }

        /// <summary>
        /// Tabs is used as a flag set: each child tab whose ID shares a bit with the parsed value
        /// is marked initialized. A name that is not a tab marks every web view of the current view
        /// instead.
        /// </summary>
        void ExecuteWebViewInitialized(string query)
        {
            // The log entry is written before parsing, and only for the exact text "Home".
            if (query == "Home")
            {
                // The Home page finishing its load is recorded for the app-start log collection.
                LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End load home page");
            }

            Tabs tab;

            // Enum.TryParse accepts comma-separated names, so "Home, Chats" marks the child tabs
            // of both. A single name marks the tabs whose ID shares its bit.
            if (Enum.TryParse(query, out tab))
            {
                // Only a ViewMain has tabs to mark; any other main view ends the command.
                var viewMain = NavigationManager.Instance.CurrentViewMain as ViewMain;

                if (viewMain == null)
                {
                    return;
                }

                foreach (var childTab in viewMain.Tabs.Cast<ViewMainTabPage>().SelectMany(viewMainTabPage => viewMainTabPage.ChildTabs))
                {
                    if ((tab & childTab.Model.Id) != 0)
                    {
                        childTab.WebView.Initialized = true;
                    }
                }
            }
            else
            {
                // Text that is not a tab falls back to the current view, which must expose its web
                // views through IViewWebView.
                var viewWebView = NavigationManager.Instance.CurrentView as IViewWebView;

                if (viewWebView == null)
                {
                    return;
                }

                foreach (var webView in viewWebView.WebViews)
                {
                    webView.WebView.Initialized = true;
                }
            }
        }

        void ExecuteViewReminder(string query)
        {
            var values = JObject.Parse(query);

            var id = values.Value<string>("Id");

            // Only the reminder ID is passed; contact, number and journal item stay null.
            NavigationManager.Instance.DisplayViewReminder(id, null, null, null);
        }


        void ExecuteCreateReminder(string query)
        {
            var values = JObject.Parse(query);

            var contactId = values.Value<string>("ContactId");
            var number = values.Value<string>("PhoneNumber");
            var journalItemId = values.Value<string>("JournalItemId");

            // Here the ID is null, and the contact, number and journal item from the page are
            // passed instead, the reverse of ExecuteViewReminder.
            NavigationManager.Instance.DisplayViewReminder(null, contactId,number, journalItemId);
        }

        Task<Result> ExecuteDeleteReminder(string query)
        {
            // Declining returns TrashCanceled, the same code that the other delete commands use.
            return NavigationManager.Instance.DisplayAlert(Texts.App, Texts.TrashReminder, Texts.Trash, Texts.Cancel).
                ContinueWith(
                             t =>
                             {
                                 if (!t.Result)
                                 {
                                     return new Result(ResultTypes.Failure, ResultCodes.TrashCanceled, null, "TrashCanceled");
                                 }

                                 // Unlike the other delete commands, no alert is shown when the
                                 // platform reports a failure; the result goes straight to the
                                 // page.
                                 return JSBridgePlatform.TrashReminderItem(query).Result;
                             });
        }

        void ExecuteUpdateReminderContact(string query)
        {
            // The query is parsed before the view is closed, so invalid JSON stops the command
            // with the view still open. The page then receives the JSON as Json.NET re-serializes
            // it, not the original text.
            var values = JObject.Parse(query);

            // ExecuteCloseView is async void and is not awaited, so the JavaScript below may run
            // before the view has closed.
            ExecuteCloseView();

            NavigationManager.Instance.EvaluateJavascript("$.app.resolvedReminderContact", new[]
                                                                                           {
                                                                                               JsonConvert.SerializeObject(values)
                                                                                           });
        }


        void ExecuteReminderContactUpdated(string query)
        {
            // The raw query is forwarded as the command payload with no callbacks, so the outcome
            // is not reported anywhere.
            EventController.Instance.SendCommand("UpdateReminderContact", query, null, null);
        }

        /// <summary>
        /// Uses the same tab flag matching as ExecuteWebViewInitialized, but switches JavaScript
        /// callbacks on or off instead of marking pages initialized.
        /// </summary>
        void HandleEvaluateJavascript(string query, bool handleEvaluateJavascript)
        {
            Tabs tab;

            // Follows the same parsing rules as ExecuteWebViewInitialized, so a combination of
            // flags reaches several child tabs at once.
            if (Enum.TryParse(query, out tab))
            {
                var viewMain = NavigationManager.Instance.CurrentViewMain as ViewMain;

                if (viewMain == null)
                {
                    return;
                }

                foreach (var childTab in viewMain.Tabs.Cast<ViewMainTabPage>().SelectMany(viewMainTabPage => viewMainTabPage.ChildTabs))
                {
                    if ((tab & childTab.Model.Id) != 0)
                    {
                        // Only the callback flag changes; Initialized is left as it is.
                        childTab.WebView.HandleEvaluateJavascript = handleEvaluateJavascript;
                    }
                }
            }
            else
            {
                var viewWebView = NavigationManager.Instance.CurrentView as IViewWebView;

                if (viewWebView == null)
                {
                    return;
                }

                // Every web view of the current view gets the same flag.
                foreach (WebViewUI webView in viewWebView.WebViews)
                {
                    webView.WebView.HandleEvaluateJavascript = handleEvaluateJavascript;
                }
            }
        }

        #endregion

        #endregion
    }
}
