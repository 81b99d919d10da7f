/*
 * Acts as the Xamarin.Forms application object that ties authentication, the server event stream,
 * the softphone call service and navigation together. The constructor subscribes handlers on
 * AuthManager, EventController, NetworkReachability and CallService, and Dispose removes them
 * again. An authenticate starts server communication; a successful one subscribes to events, and
 * the subscription answer configures the model (features, licenses, attachment limits, pattern
 * flags) and shows the main view. Each batch of server events is parsed once into Event elements,
 * acknowledged, passed through a chain of per-type processors that update badges, model flags and
 * in-app notifications, and then forwarded to the web view. Static state is shared across these
 * paths, including a registry of actions deferred until a connection or model-initialization state
 * is reached, and OnStart, OnResume and OnSleep drive the lifecycle flags and cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Auth;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.Collections;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.DataBase.Chats;
using CALBEREL.SoldeTor.DataBase.Logging;
using CALBEREL.SoldeTor.DataBase.Telephony;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.LocalNotifications;
using CALBEREL.SoldeTor.Meetings;
using CALBEREL.SoldeTor.Mvc.Dto;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Model;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.Services.Data;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.TelephonyDevices;
using CALBEREL.SoldeTor.UI;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.Logging;
using CALBEREL.SoldeTor.Environment.Core;
using SoldeTor.Utility.Server;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;
using Device = Xamarin.Forms.Device;
using MultiStates = SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoftphoneDtos = SoldeTor.Softphone.Core.Engine.SoftphoneDtos;

namespace CALBEREL.SoldeTor
{
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// State given to the constructor. Activate moves Background to Active and restarts
        /// navigation, OnSleep does its cleanup only while Active, and a successful authentication
        /// refreshes contacts only while Active.
        /// </summary>
        public enum ApplicationStates
        {
            Active,
            Background,

            // Older name of the same value.
            Started = Active
        }

        /// <summary>
        /// UTC time of the last OnStart or OnResume. ShouldShowInAppNotification suppresses in-app
        /// notifications while it is still default and for five seconds after it.
        /// </summary>
        private DateTime AppStartOrResumeTime;
        /// <summary>
        /// Keys of chat messages already shown as an in-app notification, in the form
        /// chatId-messageId, created with a size argument of 1000. ProcessChatMessagesChangedEvent
        /// checks and adds keys here so one message raises at most one notification while its key
        /// is held.
        /// </summary>
        readonly LimitedSizeHashSet<string> messageIdsShownInPushes = new LimitedSizeHashSet<string>(1000);
        /// <summary>
        /// Actions deferred by ExecuteOnState, keyed by the exact pair of requested connection
        /// state and model-initialization state, either of which may be null. Entries are added and
        /// removed only under executeOnStateLock, and a key's whole list is removed at once when
        /// that same pair is fired.
        /// </summary>
        private static ConcurrentDictionary<Tuple<ConnectionStates?, ModelInitializationStates?>, List<Action>> executeOnStateActions;
        /// <summary>
        /// Guards executeOnStateActions together with the state check in ExecuteOnState, so
        /// checking, adding and flushing never interleave; created in the static constructor.
        /// </summary>
        private static object executeOnStateLock;
        private static bool fromViewConnect;
        private static Tabs initialTab;
        private static string initialView;
        /// <summary>
        /// XML names of the Event elements and their Data, Id and Type attributes in a server event
        /// batch, created once in the static constructor and reused by every parse.
        /// </summary>
        private static XName nameData;
        private static XName nameEvent;
        private static XName nameId;
        private static XName nameType;
        private bool disposed;
        private static string openedWithPushNotificationMessageId;
        private static PNMessageTypes openedWithPushNotificationMessageType;

        /// <summary>
        /// Builds the XAML components, records the initial application state and UI culture, then
        /// subscribes the seven instance handlers that Dispose later removes. NavigationManager is
        /// started last, after every handler is attached. Both ends of the constructor are written
        /// to the app-starting log collection.
        /// </summary>
        public App(ApplicationStates applicationState = ApplicationStates.Active)
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Start - App Constructor");

            InitializeComponent();

            disposed = false;
            ApplicationState = applicationState;

            Texts.Culture = Globalization.Instance.CurrentUICulture;
            AuthManager.Instance.OnAuthenticate += AuthManager_OnAuthenticate;
            AuthManager.Instance.OnAuthenticateSucceeded += AuthManager_OnAuthenticateSucceeded;
            AuthManager.Instance.OnAuthenticateFailed += Instance_OnAuthenticateFailed;
            EventController.Instance.OnEvent += EventController_OnEvent;
            NetworkReachability.Instance.Changed += NetworkReachability_Changed;
            CallService.Instance.CallEnded += CallEndedHandler;
            CallService.Instance.CallCollectionChanged += CallCollectionChangedHandler;

            NavigationManager.Instance.Start(applicationState);

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "End - App Constructor");
        }

        /// <summary>
        /// Raised once a successful subscription answer has been handled, after features and
        /// versions are applied and before the main view is displayed; carries the build and the
        /// raw service version.
        /// </summary>
        public static event EventHandler<Environment.EventArgsVersions> Initialized;

        /// <summary>
        /// Raised by ProcessIMTemplateChangedEvent only when the allowed flag or the maximum
        /// attachment size actually changed.
        /// </summary>
        public static event EventHandler ModelIMAttachmentsChanged;

        /// <summary>
        /// Set by the constructor and by Activate; only this instance changes it.
        /// </summary>
        public ApplicationStates ApplicationState
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to false when each authenticate starts and to true when it succeeds.
        /// CallEndedHandler re-authenticates when a call ends while this is false.
        /// </summary>
        public static bool Authenticated
        {
            get;
            private set;
        }

        /// <summary>
        /// Chat message cache loaded from settings on each successful authentication and written
        /// back to settings when an active app goes to sleep; null until the first authentication
        /// succeeds.
        /// </summary>
        public static Dictionary<string, string> CachedChatMessages
        {
            get;
            private set;
        }

        /// <summary>
        /// Read-once flag: the getter returns the stored value and clears it to false, so only the
        /// first reader after a set sees true.
        /// </summary>
        public static bool FromViewConnect
        {
            get
            {
                var fromViewConnect = App.fromViewConnect;

                App.fromViewConnect = false;

                return fromViewConnect;
            }

            set
            {
                fromViewConnect = value;
            }
        }

        /// <summary>
        /// Read-once tab: reading returns the stored tab and resets it to Tabs.Unknown.
        /// NavigateToView sets it before calling NavigationManager.InitTab.
        /// </summary>
        public static Tabs InitialTab
        {
            get
            {
                var initialTab = App.initialTab;

                App.initialTab = Tabs.Unknown;

                return initialTab;
            }

            set
            {
                initialTab = value;
            }
        }

        /// <summary>
        /// Read-once view name: reading returns it and resets it to null.
        /// </summary>
        public static string InitialView
        {
            get
            {
                var initialView = App.initialView;

                App.initialView = null;

                return initialView;
            }

            set
            {
                initialView = value;
            }
        }

        /// <summary>
        /// Feature list of the model, filled from the subscription answer or a FeaturesChanged
        /// event; null until one of them has set it. ConfigureFeaturesAndLicenses assigns a new
        /// list, while ProcessFeaturesChangedEvent refills the existing instance in place.
        /// </summary>
        public static List<ModelFeatures> ModelFeatures
        {
            get;
            internal set;
        }

        /// <summary>
        /// Visibility of the ConversationMeetingNew command, set from the subscription answer and
        /// updated by CommandConversationMeetingNewChanged events on services with GetState
        /// support.
        /// </summary>
        public static bool ModelCommandConversationMeetingNewIsVisible
        {
            get;
            internal set;
        }

        /// <summary>
        /// Whether chat attachments are allowed; together with ModelIMAttachmentsMaxSize it is set
        /// from the subscription answer on services with ChatSessionId support and updated by
        /// IMTemplateChanged events.
        /// </summary>
        public static bool ModelIMAttachmentsAllow
        {
            get;
            internal set;
        }

        public static int ModelIMAttachmentsMaxSize
        {
            get;
            internal set;
        }

        /// <summary>
        /// Flags of model data already loaded. Each authenticate sets ContactsLoaded,
        /// JournalItemsLoaded and PatternsLoaded together, and the loaded-event processors OR their
        /// flag in again before releasing actions waiting on it.
        /// </summary>
        public static ModelInitializationStates ModelInitializationState
        {
            get;
            internal set;
        }

        /// <summary>
        /// License list with the same element type as ModelFeatures. It is set only on services
        /// that support ModelFeaturesSms, and it is compared together with the features when
        /// deciding whether a FeaturesChanged event forces a logout.
        /// </summary>
        public static List<ModelFeatures> ModelLicenses
        {
            get;
            internal set;
        }

        /// <summary>
        /// Number of events the server reported as still queued when events were subscribed. While
        /// it is above zero, SubscribeEventsResponded does not set Connected;
        /// AcknowledgeReceivedEvents or a loaded event does that later.
        /// </summary>
        public static int NumberOfServerEventsInQueue
        {
            get;
            internal set;
        }

        /// <summary>
        /// Read-once id of the entity a push notification opened; reading resets it to
        /// string.Empty, not to null.
        /// </summary>
        public static string OpenedWithPushNotificationMessageId
        {
            get
            {
                var openedWithPushNotificationMessageId = App.openedWithPushNotificationMessageId;

                App.openedWithPushNotificationMessageId = string.Empty;

                return openedWithPushNotificationMessageId;
            }

            set
            {
                openedWithPushNotificationMessageId = value;
            }
        }

        /// <summary>
        /// Read-once message type; reading resets it to the enum default.
        /// </summary>
        public static PNMessageTypes OpenedWithPushNotificationMessageType
        {
            get
            {
                var openedWithPushNotificationMessageType = App.openedWithPushNotificationMessageType;

                App.openedWithPushNotificationMessageType = default(PNMessageTypes);

                return openedWithPushNotificationMessageType;
            }

            set
            {
                openedWithPushNotificationMessageType = value;
            }
        }

        /// <summary>
        /// Shared file the app was opened with; OnSleep clears it for an active app.
        /// </summary>
        public static ISharedFile OpenedWithSharedFile
        {
            get;
            set;
        }

        /// <summary>
        /// Pattern flags read from the subscription answer on services with ChatSessionId support;
        /// a missing key leaves the previous value.
        /// </summary>
        public static bool PatternAvailableExists
        {
            get;
            internal set;
        }

        public static bool PatternPauseExists
        {
            get;
            internal set;
        }

        public static bool PatternUnavailableExists
        {
            get;
            internal set;
        }

        /// <summary>
        /// Lifecycle flags: OnStart sets Running and clears the other two, OnResume sets Resumed
        /// and Running, and OnSleep sets Paused and clears the other two. On Android,
        /// CallCollectionChangedHandler treats Paused as being in the background.
        /// </summary>
        public static bool Paused
        {
            get;
            internal set;
        }

        public static bool Resumed
        {
            get;
            internal set;
        }

        public static bool Running
        {
            get;
            internal set;
        }

        public static bool ShouldEndEditing
        {
            get;
            set;
        }

        /// <summary>
        /// Drops every deferred action without running it. OnSleep calls it for an active app, so
        /// callbacks registered before sleeping are gone when the app comes back.
        /// </summary>
        private static void ClearOnModelInitializationState()
        {
            lock (executeOnStateLock)
            {
                executeOnStateActions.Clear();
            }
        }

        /// <summary>
        /// Releases actions waiting on a connection state alone. The key is (connectionState,
        /// null), so actions registered with a model state as well are not released here.
        /// </summary>
        internal static void ExecuteOnState(ConnectionStates connectionState)
        {
            ExecuteOnState(connectionState, (ModelInitializationStates?)null);
        }

        /// <summary>
        /// Releases actions waiting on a model-initialization state alone, keyed (null, state). The
        /// contacts, journal and patterns loaded processors call it after setting their flag.
        /// </summary>
        internal static void ExecuteOnState(ModelInitializationStates modelInitializationState)
        {
            ExecuteOnState(null, modelInitializationState);
        }

        /// <summary>
        /// Removes the list for the exact key under the lock and runs its actions after the lock is
        /// released, in the order they were registered. Each action is isolated, so one exception
        /// is logged and the rest still run; a key with nothing deferred returns early. Example: an
        /// action added with (null, PatternsLoaded) runs when ProcessPatternsLoadedEvent fires
        /// PatternsLoaded, but one added with (null, PatternsLoaded | ContactsLoaded) stays queued
        /// because its key differs.
        /// </summary>
        internal static void ExecuteOnState(ConnectionStates? connectionState, ModelInitializationStates? modelInitializationState)
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, connectionState + " " + modelInitializationState);

            List<Action> actions = null;

            lock (executeOnStateLock)
            {
                executeOnStateActions.TryRemove(Tuple.Create(connectionState, modelInitializationState), out actions);
            }

            if (actions is null)
            {
                return;
            }

            foreach (var action in actions)
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception exception)
                {
                    LogLogin.Instance.Write(() => $"App.ExecuteOnState failed on deferred execution. connectionState = [{connectionState ?.ToString() ?? "NULL"}], modelInitializationState = [{modelInitializationState ?.ToString() ?? "NULL"}]", exception);
                }
            }

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key); 
        }

        /// <summary>
        /// Looks up a style first in each merged dictionary, in order, then in the application's
        /// own resources. The first dictionary holding the key wins even if its value is not a
        /// Style, in which case null is returned. An unknown key yields a new empty Style targeting
        /// Element rather than null.
        /// </summary>
        internal static Style GetStyle(string key)
        {
            foreach (var resourceDictionary in Current.Resources.MergedDictionaries)
            {
                if (resourceDictionary.ContainsKey(key) && resourceDictionary.TryGetValue(key, out object value))
                {
                    return value as Style;
                }
            }

            if (Current.Resources.ContainsKey(key) && Current.Resources.TryGetValue(key, out object value2))
            {
                return value2 as Style;
            }

            return new Style(typeof(Element));
        }

        public static void ExecuteOnState(ConnectionStates connectionState, Action action)
        {
            ExecuteOnState(connectionState, null, action);
        }

        public static void ExecuteOnState(ModelInitializationStates modelInitializationState, Action action)
        {
            ExecuteOnState(null, modelInitializationState, action);
        }

        /// <summary>
        /// Runs the action at once unless a requested state has no flag in common with the current
        /// one. For the connection state, the bitwise AND with NavigationManager's state is
        /// compared with ConnectionStates.Unknown; for the model state, the AND with
        /// ModelInitializationState is compared with zero. A null state sets no condition, so
        /// (null, null) runs at once. Example: requesting PatternsLoaded while only ContactsLoaded
        /// is set gives an AND of zero, so the action waits for the matching fire overload.
        /// </summary>
        public static void ExecuteOnState(ConnectionStates? connectionState, ModelInitializationStates? modelInitializationState, Action action)
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, connectionState + " " + modelInitializationState);

            var executeImmediately = true;

            lock (executeOnStateLock)
            {
                // Snapshot taken inside the lock. The loaded processors set their flag before they
                // take this lock to flush, so a check here that misses the flag is still followed
                // by that flush.
                var currentModelInitializationState = ModelInitializationState;

                if (connectionState.HasValue && ((connectionState & NavigationManager.Instance.ConnectionState) == ConnectionStates.Unknown))
                {
                    executeImmediately = false;
                }

                if (modelInitializationState.HasValue && ((modelInitializationState & currentModelInitializationState) == default(ModelInitializationStates)))
                {
                    executeImmediately = false;
                }

                if (!executeImmediately)
                {
                    // A new key gets a one-element list; an existing key's list is extended in
                    // place. The check and this add share the lock with the flush, so an action
                    // cannot be added just after its key's list was taken and run.
                    executeOnStateActions.AddOrUpdate(Tuple.Create(connectionState, modelInitializationState), new List<Action> { action }, (existingModelInitializationState, existingActions) =>
                    {
                        existingActions.Add(action);

                        return existingActions;
                    });

                    return;
                }
            }

            // Runs outside the lock; a failure is logged with both requested states and is not
            // rethrown.
            try
            {
                action.Invoke();
            }
            catch (Exception exception)
            {
                LogLogin.Instance.Write(() => $"App.ExecuteOnState failed. connectionState = [{connectionState ?.ToString() ?? "NULL"}], modelInitializationState = [{modelInitializationState ?.ToString() ?? "NULL"}]", exception);
            }

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key);
        }

        /// <summary>
        /// Copies the build, service version and raw service version from VersionInformation into
        /// settings, writing only values that differ. Being async void, it lets callers continue
        /// before the raw-version write finishes, and they cannot catch its exceptions.
        /// </summary>
        public static async void UpdateVersions()
        {
            if (Settings.Settings.Build != VersionInformation.Instance.Build)
            {
                Settings.Settings.Build = VersionInformation.Instance.Build;
            }

            if (Settings.Settings.ServiceVersion != VersionInformation.Instance.ServiceVersion)
            {
                Settings.Settings.ServiceVersion = VersionInformation.Instance.ServiceVersion;
            }

            if (Settings.Settings.ServiceVersionRaw != VersionInformation.Instance.ServiceVersionRaw)
            {
                await Settings.Settings.SetServiceVersionRaw(VersionInformation.Instance.ServiceVersionRaw);
            }
        }

        /// <summary>
        /// Only a Background instance switches to Active and restarts NavigationManager for the
        /// active state; calling it while already Active does nothing.
        /// </summary>
        public void Activate()
        {
            if (ApplicationState != ApplicationStates.Background)
            {
                return;
            }

            ApplicationState = ApplicationStates.Active;

            NavigationManager.Instance.Start(ApplicationStates.Active);
        }

        /// <summary>
        /// Handles a failed event subscription. A cancellation while the main view is shown is only
        /// logged, so the user stays on the main view; any other case opens the connect view with
        /// the message wrapped in SubscribeEventsFailedException.
        /// </summary>
        private void DisplayViewConnect(Exception exception)
        {
            var presentedViewType = NavigationManager.Instance.CurrentViewTypeMain;
            var viewMainIsPresented = presentedViewType == ViewTypes.Main;
            var exceptionIsOperationCanceled = exception is OperationCanceledException;

            if (!(viewMainIsPresented && exceptionIsOperationCanceled))
            {
                NavigationManager.Instance.DisplayViewConnect(exception: new SubscribeEventsFailedException(exception.Message));
            }
            else
            {
                LogUncategorized.Instance.Write(() => "App.DisplayViewConnect: reconnect canceled by user.");
            }
        }

        /// <summary>
        /// Handles a non-success subscription answer in three ways. A license or workplace denial
        /// is shown as an UnauthorizedAccessException carrying the text after the dot, so
        /// "UnauthorizedAccessException.License" becomes "License". On Android a failed events
        /// login starts a new authenticate whose failure opens the connect view. Anything else
        /// opens the connect view with authenticateOnAppearing set and a message built as result
        /// type, colon, result code.
        /// </summary>
        private void ReConnect(Result result)
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key);
            if (result.ResultMessage == "UnauthorizedAccessException.License" || result.ResultMessage == "UnauthorizedAccessException.Workplace")
            {
                NavigationManager.Instance.DisplayViewConnect(exception: new UnauthorizedAccessException(result.ResultMessage.Split('.')[1]));
            }
            else if (result.ResultType == ResultTypes.Failure && result.ResultCode == ResultCodes.Auth_EventsLoginFailure && Device.RuntimePlatform.Equals("Android"))
            {
                AuthManager.Instance.Authenticate(authenticateResponse => { }, exception =>
                {
                    LogLogin.Instance.Write(() => "App.ReConnect.Authenticate.Exception", exception);

                    // A validation failure shows its ValidationResult without authenticating again
                    // when the view appears; other exceptions are passed to the connect view as
                    // they are.
                    if (exception is AuthenticateException authenticateException)
                    {
                        NavigationManager.Instance.DisplayViewConnect(authenticateOnAppearing: false, exception: null, validationResult: authenticateException.ValidationResult);
                    }
                    else
                    {
                        NavigationManager.Instance.DisplayViewConnect(exception: exception);
                    }
                });
            }
            else
            {
                NavigationManager.Instance.DisplayViewConnect(authenticateOnAppearing: true, exception: new SubscribeEventsSucceededWithWrongResultException($"{result.ResultType}:{result.ResultCode}"));
            }

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key);
        }

        /// <summary>
        /// Runs the cleanup once and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes the seven handlers the constructor attached. The disposed flag turns
        /// repeated calls into no-ops, and each removal has its own catch so one failing removal
        /// does not leave the later handlers attached.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            try
            {
                AuthManager.Instance.OnAuthenticate -= AuthManager_OnAuthenticate;
            }
            catch { }

            try
            {
                AuthManager.Instance.OnAuthenticateSucceeded -= AuthManager_OnAuthenticateSucceeded;
            }
            catch { }

            try
            {
                AuthManager.Instance.OnAuthenticateFailed -= Instance_OnAuthenticateFailed;
            }
            catch { }

            try
            {
                EventController.Instance.OnEvent -= EventController_OnEvent;
            }
            catch { }

            try
            {
                NetworkReachability.Instance.Changed -= NetworkReachability_Changed;
            }
            catch { }

            try
            {
                CallService.Instance.CallEnded -= CallEndedHandler;
            }
            catch { }

            try
            {
                CallService.Instance.CallCollectionChanged -= CallCollectionChangedHandler;
            }
            catch { }
        }

        /// <summary>
        /// Decides whether a feature or license change forces a logout by reducing each list to two
        /// booleans: chat IM present, and any of chat folders, chat, SMS or rooms present. A logout
        /// is required when either pair differs between old and new. Example: old features
        /// {FeatureChat} and new {FeatureChat_SMS} both give (false, true), so no logout; dropping
        /// FeatureChat_IM turns (true, x) into (false, x) and returns true. Changes to other
        /// features never count.
        /// </summary>
        private bool ModelFeaturesChangeRequiresLogout(List<ModelFeatures> oldFeatures, List<ModelFeatures> newFeatures, List<ModelFeatures> oldLicenses, List<ModelFeatures> newLicenses)
        {
            var oldModelFeaturesIndividually = new List<bool>
            {
                oldFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM),
                oldFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Folders) || oldFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat) || oldFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS) || oldFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Rooms)
            };

            var newModelFeaturesIndividually = new List<bool>
            {
                newFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM),
                newFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Folders) || newFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat) || newFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS) || newFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Rooms)
            };

            var oldModelLicensesIndividually = new List<bool>
            {
                oldLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM),
                oldLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Folders) || oldLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat) || oldLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS) || oldLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Rooms)
            };

            var newModelLicensesIndividually = new List<bool>
            {
                newLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM),
                newLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Folders) || newLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat) || newLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS) || newLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_Rooms)
            };

            return !oldModelFeaturesIndividually.SequenceEqual(newModelFeaturesIndividually) || !oldModelLicensesIndividually.SequenceEqual(newModelLicensesIndividually);
        }

        /// <summary>
        /// Called when the app returns to the foreground. It restarts the notification quiet
        /// window, trims the attachment, identification and log tables, restarts the event hub only
        /// if it is not alive, restarts the call service and sends OnResume. A new authenticate is
        /// started only when the main view is showing.
        /// </summary>
        protected override void OnResume()
        {
            AppStartOrResumeTime = DateTime.UtcNow;

            DataBase.Chats.Attachments.Instance.TruncateAttachments();
            DataBase.Telephony.Telephony.Instance.TruncateIdentificationEntries();
            DataBase.Logging.Logging.Instance.TruncateLogItems();

            LogUncategorized.Instance.Write(() => "App.OnResume");

            Paused = false;
            Resumed = true;
            Running = true;

            if (!ServerCommunicationManagement.Instance.EventHub.IsAlive)
            {
                // Unlike the authenticate path, a restart is forced here; the task is not awaited.
                ServerCommunicationManagement.Instance.TryToStarting(forceToReStart: true).Forget();
            }

            CallService.Instance.Start();

            MessagingCenter.Send(this, "OnResume");

            // Is called when
            // - user pull app to foreground if app run in background
            if (NavigationManager.Instance.CurrentViewType == ViewTypes.Softphone)
            {
                CallService.Instance.OnAppearSoftPhoneView();
            }

            var viewMainIsPresented = NavigationManager.Instance.CurrentViewTypeMain == ViewTypes.Main;

            if (!viewMainIsPresented)
            {
                return;
            }

            LogUncategorized.Instance.Write(() => "App.OnResume.Authenticate");

            Authenticate();
        }

        /// <summary>
        /// Called when the app leaves the foreground. Lifecycle flags, the OnSleep message and
        /// hiding the softphone view happen in every state; the rest runs only for an Active
        /// instance. That part drops deferred actions, clears the shared file, saves versions,
        /// releases audio and stops the call service when there are no calls and it is not
        /// connected, then stores the chat cache. Only after that write completes do Android and
        /// iOS cancel outstanding requests, stop waiting for events and send SetClientStatePaused;
        /// being async void, OnSleep returns to the platform at that await.
        /// </summary>
        protected override async void OnSleep()
        {
            LogUncategorized.Instance.Write(() => "App.OnSleep");

            Paused = true;
            Resumed = Running = false;

            MessagingCenter.Send(this, "OnSleep");

            CallService.Instance.OnHideSoftPhoneView();

            if (ApplicationState != ApplicationStates.Active)
            {
                return;
            }

            ClearOnModelInitializationState();

            OpenedWithSharedFile = null;

            UpdateVersions();

            if (CallService.Instance.HasCalls == false)
            {
                if (Environment.Core.Audio.Instance != null )
                {
                    LogSoftphone.Instance.Info2("Set Audio to inactive");
                    Environment.Core.Audio.Instance.SetInactive();
                }

                if (CallService.Instance.CurrentState != MultiStates.MultiState.Connected)
                {
                    // Stop device and web services. Cleanup any resources held.
                    CallService.Instance.Stop();
                }
            }

            await Settings.Settings.SetCachedChatMessages(CachedChatMessages);

            if (Device.RuntimePlatform.Equals("Android") || Device.RuntimePlatform.Equals("iOS"))
            {
                AuthManager.Instance.CancelAllRequests();
                ChatsManager.Instance.CancelAllRequests();
                MeetingsManager.Instance.CancelAllRequests();
                PushNotificationsManager.Instance.CancelAllRequests();
                EventController.Instance.CancelAllRequests();
                EventController.Instance.StopWaitingForEvents();

                // Let MainPage and NavigationManager know, that the app will be paused and uncertain, when it will be resumed.
                // - MainPage cancels long-lasting external operations.
                // - NavigationManager disconnects and releases instances, that hold native resources.
                //   If resources are reacquired, then NavigationManager connects instances again.
                MessagingCenter.Send(this, "SetClientStatePaused");
            }
        }

        /// <summary>
        /// Called on first start: sets the notification quiet window, trims the local tables, logs
        /// version and device, marks the app running and sends OnStart. It does not authenticate by
        /// itself.
        /// </summary>
        protected override void OnStart()
        {
            AppStartOrResumeTime = DateTime.UtcNow;
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "App.xaml");

            DataBase.Chats.Attachments.Instance.TruncateAttachments();
            DataBase.Telephony.Telephony.Instance.TruncateIdentificationEntries();
            DataBase.Logging.Logging.Instance.TruncateLogItems();

            LogUncategorized.Instance.Write(() => "App.OnStart");
            LogUncategorized.Instance.Write(() => "AppVersion: " + VersionInformation.Instance.Version);
            LogUncategorized.Instance.Write(() => "UserDevice: " + VersionInformation.Instance.Device);

            Resumed =
                Paused = false;
            Running = true;

            MessagingCenter.Send(this, "OnStart");

            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "App.xaml");
        }

        /// <summary>
        /// Starts a new authenticate and handles only its failure; the success callback does
        /// nothing. A validation failure shows the connect view with the validation result. Network
        /// failures are ignored while a call is active, leaving the current view in place. A
        /// cancellation while the main view is shown is only logged; anything else opens the
        /// connect view with the exception.
        /// </summary>
        private void Authenticate()
        {
            AuthManager.Instance.Authenticate(authenticateResponse => { }, exception =>
            {
                if (exception is AuthenticateException authenticateException)
                {
                    NavigationManager.Instance.DisplayViewConnect(authenticateOnAppearing: false, exception: null, validationResult: authenticateException.ValidationResult);
                }
                else
                {
                    // Example: a Java.IO.IOException whose message starts with "Unable to resolve
                    // host" counts as a network failure, while an IOException with any other
                    // message does not.
                    if ((exception is System.Net.Http.HttpRequestException) || (exception.GetType().FullName == "Java.Net.UnknownHostException") || ((exception.GetType().FullName == "Java.IO.IOException") && exception.Message.StartsWith("Unable to resolve host")))
                    {
                        if (CallService.Instance?.HasCalls ?? false)
                        {
                            LogUncategorized.Instance.Write(() => "App.OnResume.Authenticate: reconnect canceled due to active call.");
                            return;
                        }
                    }

                    var presentedViewType = NavigationManager.Instance.CurrentViewTypeMain;

                    var viewMainIsPresented = presentedViewType == ViewTypes.Main;

                    if (!(viewMainIsPresented && exception is OperationCanceledException))
                    {
                        LogLogin.Instance.Write(() => $"App.OnResume.Authenticate failed", exception);
                        NavigationManager.Instance.DisplayViewConnect(exception: exception);
                    }
                    else
                    {
                        LogUncategorized.Instance.Write(() => "App.OnResume.Authenticate: reconnect canceled by user.");
                    }
                }
            });
        }

        /// <summary>
        /// Raised when an authenticate starts. It marks the app unauthenticated, resets the model
        /// flags and the queued-event count, starts server communication without forcing a restart,
        /// shows Connecting, restarts the call service if it reports Connected, and attaches
        /// telephony device events.
        /// </summary>
        private void AuthManager_OnAuthenticate(object sender, EventArgs e)
        {
            LogUncategorized.Instance.Write(() => "App.AuthManager_OnAuthenticate");

            Authenticated = false;

            // With all three flags set here, actions deferred on any one of them after this point
            // run at once.
            ModelInitializationState = ModelInitializationStates.ContactsLoaded | ModelInitializationStates.JournalItemsLoaded | ModelInitializationStates.PatternsLoaded;
            NumberOfServerEventsInQueue = 0;

            ServerCommunicationManagement.Instance.TryToStarting(forceToReStart: false).Forget();

            NavigationManager.Instance.SetConnectionState(ConnectionStates.Connecting);

            if (CallService.Instance.CurrentState == MultiStates.MultiState.Connected)
            {
                CallService.Instance.Start();
            }

            TelephonyDeviceManager.Instance.AttachEvents();
        }

        /// <summary>
        /// On failure, server communication is stopped only when no call is active and is left
        /// running otherwise; telephony device events are detached in both cases.
        /// </summary>
        private void Instance_OnAuthenticateFailed(object sender, Exception e)
        {
            LogUncategorized.Instance.Write(() => "App.Instance_OnAuthenticateFailed");

            if (!CallService.Instance.HasCalls)
            {
                ServerCommunicationManagement.Instance.Stop();
            }

            TelephonyDeviceManager.Instance.DetachEvents();
        }

        /// <summary>
        /// Raised after a successful authenticate. It marks the app authenticated, reloads the chat
        /// cache from settings, marks the credential valid, clears any logged-out credential, then
        /// subscribes to server events, sending the answer to SubscribeEventsResponded and an
        /// exception to DisplayViewConnect. Contacts are refreshed with a 60-second argument only
        /// for an Active instance.
        /// </summary>
        private void AuthManager_OnAuthenticateSucceeded(object sender, AuthenticateResponse e)
        {
            LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key, "Authentication Succeeded");
            LogLogin.Instance.Write(() => $"App.AuthManager_OnAuthenticateSucceeded:  ServiceVersion = [{e.ServiceVersion}], ValidationResult = [{e.ValidationResult}]");

            Authenticated = true;
            CachedChatMessages = Settings.Settings.CachedChatMessages;
            Settings.Settings.WebAppCredentialValid = true;
            Settings.Settings.ClearLoggedOutUserCredential();

            LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents");
            LogLogin.Instance.Write(() => "Username: " + Settings.Settings.WebAppCredentialUserName);

            EventController.Instance.SubscribeEvents(SubscribeEventsResponded, exception =>
            {
                LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Exception", exception);
                DisplayViewConnect(exception);
            });

            if (ApplicationState == ApplicationStates.Active)
            {
                ContactSourceGarveNix.Instance.UpdateContactsIfNecessary(TimeSpan.FromSeconds(60));
            }
        }

        /// <summary>
        /// Answer of the event subscription made after a successful authentication. A successful
        /// result configures the model from its data, starts waiting for events and shows the main
        /// view; any other result reconnects.
        /// </summary>
        private void SubscribeEventsResponded(Result result)
        {
            if (result.ResultType != ResultTypes.Success)
            {
                ReConnect(result);
                return;
            }

            // Parsed first, because whether Connected is set below depends on it.
            NumberOfServerEventsInQueue = ParseNumberOfServerEventsInQueue(result);
            // Model flags and versions are applied before Initialized is raised and the main view
            // is displayed.
            ConfigureFeaturesAndLicenses(result);
            UpdateVersions();

            // With events still queued on the server, Connected follows once they have arrived
            // (AcknowledgeReceivedEvents).
            if (NumberOfServerEventsInQueue == 0)
            {
                NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);
            }

            EventController.Instance.StartWaitingForEvents();

            Initialized?.Invoke(this, new Environment.EventArgsVersions(VersionInformation.Instance.Build, VersionInformation.Instance.ServiceVersionRaw));

            // A resume re-subscribes while the main view is shown; a login or a start comes from the connect view.
            var viewMainWasPresented = NavigationManager.Instance.CurrentViewTypeMain == ViewTypes.Main;
            NavigationManager.Instance.DisplayViewMain();
            // The platform looks again at the intent that started it (a call notification's action).
            MessagingCenter.Send(this, "MainPageDisplayed");

            // Logged in or started: the platform registers the push token and checks its permissions once.
            if (!viewMainWasPresented)
                MessagingCenter.Send(this, "RegisterForRemoteNotifications");
        }

        /// <summary>
        /// Reads NumberOfServerEventsInQueue from the JSON result data; for example
        /// {"NumberOfServerEventsInQueue": 3} gives 3. Null or blank data, a service without that
        /// version, a missing key or any parse error all give 0, which lets
        /// SubscribeEventsResponded set Connected at once.
        /// </summary>
        private int ParseNumberOfServerEventsInQueue(Result result)
        {
            try
            {
                if ((result == null) || string.IsNullOrWhiteSpace(result.ResultData))
                {
                    return 0;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.NumberOfServerEventsInQueue))
                {
                    return 0;
                }

                var root = JObject.Parse(result.ResultData);

                if (root.TryGetValue("NumberOfServerEventsInQueue", out JToken jToken))
                {
                    return jToken.Value<int>();
                }
            }
            catch (Exception exception)
            {
                LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.NumberOfServerEventsInQueue failed", exception);
            }

            return 0;
        }

        /// <summary>
        /// Applies the model settings in the subscription JSON, each group only when the service
        /// version supports it: meeting command visibility, attachment limits, features, licenses
        /// and pattern flags. Missing keys keep the previous values. One try covers all groups, so
        /// a failure in a later group leaves the earlier ones applied and is only logged.
        /// </summary>
        private void ConfigureFeaturesAndLicenses(Result result)
        {
            try
            {
                if ((result == null) || string.IsNullOrWhiteSpace(result.ResultData))
                {
                    return;
                }

                var root = JObject.Parse(result.ResultData);

                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.StartNewMeeting");

                    if (root.TryGetValue("CommandConversationMeetingNewIsVisible", out JToken jToken))
                    {
                        ModelCommandConversationMeetingNewIsVisible = jToken.Value<bool>();
                    }
                }

                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
                {
                    LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.ModelIMAttachments");

                    if (root.TryGetValue("IMAttachmentsAllow", out JToken jToken))
                    {
                        ModelIMAttachmentsAllow = jToken.Value<bool>();
                    }

                    if (root.TryGetValue("IMAttachmentsMaxSize", out jToken))
                    {
                        ModelIMAttachmentsMaxSize = jToken.Value<int>();
                    }
                }

                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ClearActions))
                {
                    LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.ModelFeatures");

                    if (root.TryGetValue("Features", out JToken jToken))
                    {
                        // Each integer in the array is cast to ModelFeatures, so [2, 7] becomes
                        // the enum values numbered 2 and 7, in a new list. Services without
                        // ModelFeaturesSms support get FeatureChat_SMS added.
                        ModelFeatures = jToken.Select(f => (ModelFeatures)((int)f)).ToList();

                        if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
                        {
                            ModelFeatures.Add(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS);
                        }
                    }
                }

                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
                {
                    LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.ModelLicenses");

                    if (root.TryGetValue("Licenses", out JToken jToken))
                    {
                        // Licenses are only read on ModelFeaturesSms services; on others
                        // ModelLicenses keeps its previous value, which is null if it was never
                        // set.
                        ModelLicenses = jToken.Select(l => (ModelFeatures)((int)l)).ToList();
                    }
                }

                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
                {
                    LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.Pattern.Exists");

                    if (root.TryGetValue("PatternAvailableExists", out JToken jToken))
                    {
                        PatternAvailableExists = jToken.Value<bool>();
                    }

                    if (root.TryGetValue("PatternPauseExists", out jToken))
                    {
                        PatternPauseExists = jToken.Value<bool>();
                    }

                    if (root.TryGetValue("PatternUnavailableExists", out jToken))
                    {
                        PatternUnavailableExists = jToken.Value<bool>();
                    }
                }
            }
            catch (Exception exception)
            {
                LogLogin.Instance.Write(() => "App.AuthManager_OnAuthenticateSucceeded.SubscribeEvents.Result.ModelIMAttachmentsOrFeaturesOrLicenses failed", exception);
            }
        }

        /// <summary>
        /// When a call ends while unauthenticated, a new authenticate is started; while
        /// authenticated nothing happens.
        /// </summary>
        void CallEndedHandler(SoftphoneDtos.CallEventArgs args)
        {
            LogSoftphone.Instance.Info2("App.CallEndedHandler");

            // App was disconnected (in background)
            if (!Authenticated)
            {
                LogSoftphone.Instance.Info2("App.CallEndedHandler.Authenticate");
                Authenticate();
            }
        }

        /// <summary>
        /// Runs on each change of the call collection. The app counts as in the background on iOS
        /// when the platform app manager reports it is not in the foreground, and on Android when
        /// Paused is set; on other platforms it never does. In the background, with no calls left
        /// and the call service not Connected, the call service is stopped.
        /// </summary>
        private void CallCollectionChangedHandler(object sender, IEnumerable<(ICall Change, CallChangeActionType Event)> changes)
        {
            var appInBackground = (Is_iOS && !global::SoldeTor.Environment.Core.Environment.AppManager.Instance.IsInForeground())
                || (IsAndroid && Paused);
            var hasCalls = CallService.Instance.HasCalls;
            var callServiceState = CallService.Instance.CurrentState;

            LogSoftphone.Instance.Info2($"CallCollectionChangedHandler. AppInBackground:{appInBackground}, HasCalls:{hasCalls}, CallServiceState:{callServiceState}");

            // Device.StartTimer is called by WebView events, which are not called in background.
            // Therefore we have to stop the CallService.
            if (appInBackground && !hasCalls && callServiceState != MultiStates.MultiState.Connected)
            {
                CallService.Instance.Stop();
            }
        }

        /// <summary>
        /// Entry point for each batch of server events. Only a Success result with non-empty data
        /// is parsed, once, into the Event elements that the processors share. If parsing fails,
        /// events stays null: processors that search it fail inside their own catch, while those
        /// that only test the raw text still run. Events are acknowledged before processing. The
        /// whole result, failures included, then goes to the web view, and FeaturesChanged is
        /// handled only after that delivery.
        /// </summary>
        private void EventController_OnEvent(object sender, Result e)
        {
            XElement[] events = null;

            var resultCodeSuccess = e.ResultCode == ResultCodes.Success;
            var serverResultDataContainsEvents = resultCodeSuccess && !string.IsNullOrEmpty(e.ResultData);

            if (serverResultDataContainsEvents)
            {
                try
                {
                    events = XElement.Parse(e.ResultData)
                                     .Descendants(nameEvent)
                                     .ToArray();
                }
                catch (Exception exception)
                {
                    LogServerEvents.Instance.Write(() => "App.EventController_OnEvent: parsing events failed", exception);
                }

                AcknowledgeReceivedEvents(events);

                // Each processor tests the raw text for its type first and catches its own
                // exceptions, so one failing does not stop the rest. ProcessChatRelatedEventsAsync
                // is async void and may still be awaiting navigation while the later processors
                // run.
                ProcessIMTemplateChangedEvent(e.ResultData, events);
                ProcessCommandConversationMeetingNewChangedEvent(e.ResultData, events);
                ProcessChatRelatedEventsAsync(e.ResultData, events);
                ProcessJournalNewEntriesChangedEvent(e.ResultData, events);
                ProcessActiveMeetingsCountChangedEvent(e.ResultData, events);
                ProcessActiveMeetingsChangedEvent(e.ResultData, events);
                ProcessChatMessagesChangedEvent(e.ResultData, events);
                ProcessExpiredRemindersCountChanged(e.ResultData, events);
                ProcessExpiredRemindersChanged(e.ResultData, events);
                ProcessPictureChangedEvent(e.ResultData, events);
                ProcessContactsLoadedEvent(e.ResultData);
                ProcessJournalItemsLoadedEvent(e.ResultData);
                ProcessPatternsLoadedEvent(e.ResultData);
                ProcessReloginNeededEvent(e.ResultData);
                ProcessJournalItemsChangedEvent(e.ResultData, events);
            }

            DeliverEventToWebView(e);

            if (serverResultDataContainsEvents)
            {
                ProcessFeaturesChangedEvent(e.ResultData, events);
            }
        }

        /// <summary>
        /// First, if events were queued at subscription time, a batch at least that large clears
        /// the count and sets Connected. The count is compared, not decremented: with 3 queued, a
        /// batch of 4 clears it while a batch of 2 leaves it at 3. Second, the Id attribute of each
        /// event is sent back to the server, as strings on services with ChatSessionId support and
        /// as integers otherwise. Events without an Id are skipped, and an empty list sends
        /// nothing.
        /// </summary>
        private void AcknowledgeReceivedEvents(XElement[] events)
        {
            try
            {
                if (NumberOfServerEventsInQueue > 0 && NumberOfServerEventsInQueue - events.Length <= 0)
                {
                    NumberOfServerEventsInQueue = 0;

                    NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);
                }

                // Inform XP that the just received event was received.
                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
                {
                    var eventIds =
                        events.Select(n => n.Attribute(nameId)?.Value)
                              .Where(i => i != null)
                              .ToList();

                    if (eventIds.Any())
                    {
                        EventController.Instance.AcknowledgeEvents(eventIds);
                    }
                }
                else
                {
                    // int.MinValue marks a missing Id and is filtered out. A non-numeric Id throws
                    // in Convert.ToInt32, and then the batch is not acknowledged and the exception
                    // is logged.
                    var eventIds =
                        events.Select(n =>
                        {
                            var attribute = n.Attribute(nameId);
                            return (attribute != null) ? Convert.ToInt32(attribute.Value) : int.MinValue;
                        })
                              .Where(i => !i.Equals(int.MinValue))
                              .ToList();

                    if (eventIds.Any())
                    {
                        EventController.Instance.AcknowledgeEvents(eventIds);
                    }
                }
            }
            catch (Exception exception)
            {
                LogServerEvents.Instance.Write(() => "App.AcknowledgeReceivedEvents: acknowledging events failed", exception);
            }
        }

        /// <summary>
        /// Applies the last FeaturesChanged event of the batch. The current lists are copied first,
        /// then ModelFeatures and ModelLicenses are cleared and refilled in place, so code holding
        /// those list references sees the new values. If either key was present,
        /// MESSAGE_FEATURESCHANGED is sent with the result of ModelFeaturesChangeRequiresLogout.
        /// Both lists must already exist, because copying a null list throws and the event is then
        /// only logged.
        /// </summary>
        private void ProcessFeaturesChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "FeaturesChanged";

                // Quick case-sensitive text test on the raw data before the parsed elements are
                // searched; IndexOf returns -1 when the text is absent. The other processors use
                // the same test.
                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                // Only the last event of this type counts; a null entry means that event had no
                // Data attribute.
                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                var oldModelFeatures = new List<ModelFeatures>(ModelFeatures);
                if (jObject.TryGetValue("Features", out JToken jToken))
                {
                    ModelFeatures.Clear();
                    ModelFeatures.AddRange(jToken.Select(f => (ModelFeatures)((int)f)));

                    if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
                    {
                        ModelFeatures.Add(Mvc.Dto.Model.ModelFeatures.FeatureChat_SMS);
                    }
                }

                var oldModelLicenses = new List<ModelFeatures>(ModelLicenses);
                if (jObject.TryGetValue("Licenses", out JToken jTokenLicenses))
                {
                    ModelLicenses.Clear();
                    ModelLicenses.AddRange(jTokenLicenses.Select(l => (ModelFeatures)((int)l)));
                }

                // jToken and jTokenLicenses stay null when their key is missing, so the message is
                // sent only if at least one list was replaced.
                if ((jToken != null) || (jTokenLicenses != null))
                {
                    MessagingCenter.Send(this, Messages.MESSAGE_FEATURESCHANGED, ModelFeaturesChangeRequiresLogout(oldModelFeatures, ModelFeatures, oldModelLicenses, ModelLicenses));
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessFeaturesChangedEvent: checking for updated features and licenses failed", exception);
            }
        }

        /// <summary>
        /// Updates the attachment settings from the last IMTemplateChanged event. Both keys must be
        /// present. If either value differs, both are overwritten and ModelIMAttachmentsChanged is
        /// raised; otherwise nothing happens. Example: allowed stays true but the maximum size goes
        /// from 10 to 20, so the event is raised.
        /// </summary>
        private void ProcessIMTemplateChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "IMTemplateChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                if (!(jObject.TryGetValue("AttachmentsAllow", out JToken jTokenAttachmentsAllow) && jObject.TryGetValue("AttachmentsMaxSize", out JToken jTokenAttachmentsMaxSize)))
                {
                    return;
                }

                var imAttachmentsAllowNew = jTokenAttachmentsAllow.Value<bool>();
                var imAttachmentsMaxSizeNew = jTokenAttachmentsMaxSize.Value<int>();

                if (ModelIMAttachmentsAllow.Equals(imAttachmentsAllowNew))
                {
                    if (ModelIMAttachmentsMaxSize.Equals(imAttachmentsMaxSizeNew))
                    {
                        return;
                    }
                }

                ModelIMAttachmentsAllow = imAttachmentsAllowNew;
                ModelIMAttachmentsMaxSize = imAttachmentsMaxSizeNew;

                ModelIMAttachmentsChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessIMTemplateChangedEvent: checking for updates in instant messaging template failed", exception);
            }
        }

        /// <summary>
        /// Tracks only the visibility of the ConversationMeetingNew command, and only on services
        /// with GetState support. Other command ids and unchanged visibility are ignored; a change
        /// is stored and published as MESSAGE_COMMANDISVISIBLECHANGED with the command id and the
        /// new value.
        /// </summary>
        private void ProcessCommandConversationMeetingNewChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "CommandConversationMeetingNewChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1 || !VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                if (!(jObject.TryGetValue("CommandId", out JToken jTokenCommandId) && jObject.TryGetValue("IsVisible", out JToken jTokenIsVisible)))
                {
                    return;
                }

                var commandId = jTokenCommandId.Value<string>();
                var isVisible = jTokenIsVisible.Value<bool>();

                if (!string.Equals(commandId, "ConversationMeetingNew") || ModelCommandConversationMeetingNewIsVisible.Equals(isVisible))
                {
                    return;
                }

                ModelCommandConversationMeetingNewIsVisible = isVisible;

                MessagingCenter.Send(this, Messages.MESSAGE_COMMANDISVISIBLECHANGED, Tuple.Create(commandId, isVisible));
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessCommandConversationMeetingNewChangedEvent: checking for possibility to start new meetings failed", exception);
            }
        }

        /// <summary>
        /// Acts only while at least one chat view exists. A ConversationsChangedChatRemoved event
        /// anywhere in the batch pops navigation to the root, whichever chat was removed, and ends
        /// processing. Otherwise the last CommandChatConnectChanged event hides the keyboard unless
        /// its IsVisible is false.
        /// </summary>
        private async void ProcessChatRelatedEventsAsync(string resultData, IEnumerable<XElement> events)
        {
            if (NavigationManager.Instance.GetExistingViews<ViewChat>().Count <= 0)
            {
                return;
            }

            // Return to MainPage when
            // - Chat is open
            // - Chat is closed by server
            if (resultData.IndexOf("type=\"ConversationsChangedChatRemoved\"") > -1)
            {
                try
                {
                    await NavigationManager.Instance.PopToRootAsync();
                }
                catch (Exception exception)
                {
                    LogUncategorized.Instance.Write(() => "App.EventController_OnEvent: removing current chat failed", exception);
                }

                return;
            }

            // Hide keyboard when
            // - Chat is open
            // - Status ChatConnect is set
            const string type = "CommandChatConnectChanged";
            if (resultData.IndexOf($"type=\"{type}\"") <= -1) {
                return;
            }

            try
            {
                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                if (JObject.Parse(eventString).Value<bool>("IsVisible") == false)
                {
                    return;
                }

                NavigationManager.Instance.HideKeyboard();
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessChatRelatedEventsAsync: updating chat command \"ChatConnect\" failed", exception);
            }
        }

        /// <summary>
        /// Sets the Chats badge to NewChatEntriesCount and the JournalItems badge to fax plus voice
        /// entries; for example, 2 fax and 3 voice entries give 5. All three counts must be
        /// present, and only services with GetState support are handled.
        /// </summary>
        private void ProcessJournalNewEntriesChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "JournalNewEntriesChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1 || !VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                if (!(jObject.TryGetValue("NewChatEntriesCount", out JToken jTokenNewChatEntriesCount) && jObject.TryGetValue("NewFaxEntriesCount", out JToken jTokenNewFaxEntriesCount) && jObject.TryGetValue("NewVoiceEntriesCount", out JToken jTokenNewVoiceEntriesCount)))
                {
                    return;
                }

                var newChatEntriesCount = jTokenNewChatEntriesCount.Value<int>();
                var newFaxEntriesCount = jTokenNewFaxEntriesCount.Value<int>();
                var newVoiceEntriesCount = jTokenNewVoiceEntriesCount.Value<int>();

                Badges.Instance.SetBadge(Tabs.Chats, newChatEntriesCount, BadgeNotificationTypes.None, null);
                Badges.Instance.SetBadge(Tabs.JournalItems, newFaxEntriesCount + newVoiceEntriesCount, BadgeNotificationTypes.None, null);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessJournalNewEntriesChangedEvent: checking for new journal entries failed", exception);
            }
        }

        /// <summary>
        /// Sets the Meetings badge from ActiveMeetingsCount of the last such event, on services
        /// with GetState support.
        /// </summary>
        private void ProcessActiveMeetingsCountChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "ActiveMeetingsCountChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                if (jObject.TryGetValue("ActiveMeetingsCount", out JToken jToken))
                {
                    var numberOfActiveMeetings = jToken.Value<int>();

                    Badges.Instance.SetAppointmentsTabBadge(Tabs.Meetings, numberOfActiveMeetings, BadgeNotificationTypes.None);
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessActiveMeetingsCountChangedEvent: checking for new active meetings failed", exception);
            }
        }

        /// <summary>
        /// Shows a meeting-started notification for each ActiveMeetingsChanged event that has a
        /// Subject and a MeetingId. The meeting shown in the open chat is skipped, matched either
        /// by its ChatId against the event Id or by its ConferenceDbGuid against MeetingId. A
        /// missing Id leaves EntityId null. The placeholders carry the tab and message type as
        /// decimal strings.
        /// </summary>
        private void ProcessActiveMeetingsChangedEvent(string resultData, XElement[] events)
        {
            try
            {
                const string type = "ActiveMeetingsChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventStrings = FindEvents(events, type);

                foreach (var eventString in eventStrings)
                {
                    if (eventString is null)
                    {
                        continue;
                    }

                    var jObject = JObject.Parse(eventString);
                    if (!(jObject.TryGetValue("Subject", out JToken jTokenSubject) && jObject.TryGetValue("MeetingId", out JToken jTokenMeetingId)))
                    {
                        continue;
                    }

                    var subject = jTokenSubject.Value<string>();
                    var conferenceDbGuid = jTokenMeetingId.Value<string>();

                    string conferenceId = null;

                    if (jObject.TryGetValue("Id", out JToken jTokenId))
                    {
                        conferenceId = jTokenId.Value<string>();
                    }

                    var currentView = NavigationManager.Instance.CurrentView as ViewChat;

                    var chatId = currentView?.ChatId;
                    var currentConferenceDbGuid = currentView?.ConferenceDbGuid;

                    if (!string.IsNullOrEmpty(chatId) && (chatId == conferenceId))
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(currentConferenceDbGuid) && (currentConferenceDbGuid == conferenceDbGuid))
                    {
                        continue;
                    }

                    var placeholders = new Dictionary<string, string>
                    {
                        ["TargetTab"] = ((int)Tabs.Meetings).ToString(),
                        ["MessageType"] = ((int)PNMessageTypes.CONFERENCE_START).ToString(),
                        ["EntityId"] = conferenceId
                    };

                    if (ShouldShowInAppNotification())
                    {
                        LocalNotifications.LocalNotifications.Instance.ShowNotification(Texts.PushTitle_MeetingStarted, subject, placeholders);
                    }
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessActiveMeetingsCountChangedEvent: checking for new active meetings failed", exception);
            }
        }

        /// <summary>
        /// Shows an in-app notification for new chat messages. Nothing happens unless IM is both
        /// licensed and enabled, the service supports GetState, and the user is not already on the
        /// Chats tab of the main view. Each event must name a ChatId. The open chat is skipped,
        /// only the last entry of Messages is considered, and system messages and messages with
        /// Direction 1 are skipped.
        /// </summary>
        private void ProcessChatMessagesChangedEvent(string resultData, XElement[] events)
        {
            try
            {
                const string type = "ChatMessagesChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                if (!(ModelLicenses.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM) && ModelFeatures.Contains(Mvc.Dto.Model.ModelFeatures.FeatureChat_IM)))
                {
                    return;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                if (NavigationManager.Instance.CurrentView is ViewMain && NavigationManager.Instance.CurrentTab == Tabs.Chats)
                {
                    return;
                }

                var eventStrings = FindEvents(events, type);

                foreach (var eventString in eventStrings)
                {
                    if (eventString is null)
                    {
                        continue;
                    }
                    
                    var jObject = JObject.Parse(eventString);
                    if (!jObject.TryGetValue("ChatId", out JToken jTokenChatId))
                    {
                        continue;
                    }

                    var chatId = jTokenChatId.Value<string>();
                    var currentView = NavigationManager.Instance.CurrentView;

                    if (!(currentView is ViewChat viewChat && viewChat.ChatId == chatId))
                    {
                        if (jObject.TryGetValue("Messages", out JToken messages))
                        {
                            var message = messages.LastOrDefault();
                            
                            if (message != null)
                            {
                                var messageObject = message.Value<JObject>();
                                if (!(messageObject.TryGetValue("IsSystemMessage", out JToken jTokenIsSystemMessage) && jTokenIsSystemMessage.Value<bool>()))
                                {
                                    if (!(messageObject.TryGetValue("Direction", out JToken jTokenDirection) && jTokenDirection.Value<int>() == 1))
                                    {
                                        string messageId;
                                        if (messageObject.TryGetValue("Id", out JToken jTokenId))
                                        {
                                            messageId = jTokenId.Value<string>();
                                        }
                                        else
                                        {
                                            messageId = string.Empty;
                                        }

                                        // Example: chat 42 and message 7 give the key 42-7, while
                                        // a message without an Id gives 42-, so such messages
                                        // share one key per chat. The key is recorded before the
                                        // text and time-window checks below, so a message dropped
                                        // by them is not shown later.
                                        var key = chatId + "-" + messageId; // NOTE: Should be good enough to avoid duplicate push notifications.

                                        if (!messageIdsShownInPushes.Contains(key))
                                        {
                                            messageIdsShownInPushes.Add(key);

                                            // Data is preferred, with ShortData as the fallback; a
                                            // message with neither shows no notification.
                                            string messageData;
                                            if (messageObject.TryGetValue("Data", out JToken jToken))
                                            {
                                                messageData = jToken.Value<string>();
                                            }
                                            else
                                            {
                                                messageData = string.Empty;
                                            }

                                            if (string.IsNullOrEmpty(messageData))
                                            {
                                                if (messageObject.TryGetValue("ShortData", out JToken jTokenShortData))
                                                {
                                                    messageData = jTokenShortData.Value<string>();
                                                }
                                                else
                                                {
                                                    messageData = string.Empty;
                                                }
                                            }

                                            if (!string.IsNullOrEmpty(messageData))
                                            {
                                                string senderName;
                                                if (messageObject.TryGetValue("ContactDisplayName", out JToken jTokenContactDisplayName))
                                                {
                                                    senderName = jTokenContactDisplayName.Value<string>();
                                                }
                                                else
                                                {
                                                    senderName = string.Empty;
                                                }

                                                // The sender's display name is the title; when it is
                                                // missing or empty, the generic IM text is used.
                                                var title = (string.IsNullOrEmpty(senderName)) ? Texts.ViewSettings_PushNotificationsMessageTypeIM : senderName;

                                                var placeholders = new Dictionary<string, string>
                                                {
                                                    ["TargetTab"] = ((int)Tabs.Chats).ToString(),
                                                    ["MessageType"] = ((int)PNMessageTypes.IM).ToString(),
                                                    ["EntityId"] = chatId
                                                };

                                                if (ShouldShowInAppNotification())
                                                {
                                                    LocalNotifications.LocalNotifications.Instance.ShowNotification(title, messageData, placeholders);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessActiveMeetingsCountChangedEvent: checking for new active meetings failed", exception);
            }
        }

        /// <summary>
        /// True only more than five seconds after the last OnStart or OnResume, and false before
        /// either has run. Example: resumed at 10:00:00, an event at 10:00:03 shows nothing, while
        /// one at 10:00:06 is shown. Notifications inside that window are dropped, not delayed.
        /// </summary>
        private bool ShouldShowInAppNotification()
        {
            if (AppStartOrResumeTime == default)
            {
                return false;
            }

            var span = DateTime.UtcNow - AppStartOrResumeTime;
            if (span.TotalSeconds > 5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the Reminders badge from ExpiredRemindersCount of the last event, on services with
        /// ModelReminders support.
        /// </summary>
        private void ProcessExpiredRemindersCountChanged(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "ExpiredRemindersCountChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1
                    || !VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelReminders))
                {
                    return;
                }

                var eventString = FindEvents(events, type).LastOrDefault();

                if (eventString is null)
                {
                    return;
                }

                var jObject = JObject.Parse(eventString);
                if (!jObject.TryGetValue("ExpiredRemindersCount", out JToken jToken))
                {
                    return;
                }

                var numberOfExpiredReminders = jToken.Value<int>();

                Badges.Instance.SetAppointmentsTabBadge(Tabs.Reminders, numberOfExpiredReminders, BadgeNotificationTypes.None);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessActiveMeetingsCountChangedEvent: checking for new active meetings failed", exception);
            }
        }

        /// <summary>
        /// Shows one reminder notification for each entry in the ExpiredReminders array of each
        /// event; both ModelReminders and GetState support are required. A missing Subject or Id
        /// becomes an empty string, and the notification still appears.
        /// </summary>
        private void ProcessExpiredRemindersChanged(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "ExpiredRemindersChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1
                    || !VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelReminders))
                {
                    return;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventStrings = FindEvents(events, type);

                foreach (var eventString in eventStrings)
                {
                    if (eventString is null)
                    {
                        continue;
                    }

                    var jObject = JObject.Parse(eventString);
                    if (!jObject.TryGetValue("ExpiredReminders", out JToken jToken))
                    {
                        continue;
                    }

                    foreach (var jTokenJObject in jToken)
                    {
                        var oneReminderJObject = jTokenJObject.Value<JObject>();

                        string subject;
                        if (oneReminderJObject.TryGetValue("Subject", out JToken jTokenSubject))
                        {
                            subject = jTokenSubject.Value<string>();
                        }
                        else
                        {
                            subject = string.Empty;
                        }

                        string id;
                        if (oneReminderJObject.TryGetValue("Id", out JToken jTokenId))
                        {
                            id = jTokenId.Value<string>();
                        }
                        else
                        {
                            id = string.Empty;
                        }

                        var placeholders = new Dictionary<string, string>
                        {
                            ["TargetTab"] = ((int)Tabs.Reminders).ToString(),
                            ["MessageType"] = ((int)PNMessageTypes.REMINDER).ToString(),
                            ["EntityId"] = id
                        };

                        if (ShouldShowInAppNotification())
                        {
                            LocalNotifications.LocalNotifications.Instance.ShowNotification(Texts.ViewSettings_PushNotificationsMessageTypeReminder, subject, placeholders);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessActiveMeetingsCountChangedEvent: checking for new active meetings failed", exception);
            }
        }

        /// <summary>
        /// Marks journal items as loaded, releases actions deferred on JournalItemsLoaded and sets
        /// Connected. The flag is set before the flush, so a concurrent ExecuteOnState either sees
        /// it or is flushed.
        /// </summary>
        private void ProcessJournalItemsLoadedEvent(string resultData)
        {
            try
            {
                if (resultData.IndexOf("type=\"JournalItemsLoaded\"") <= -1)
                {
                    return;
                }

                ModelInitializationState |= ModelInitializationStates.JournalItemsLoaded;

                ExecuteOnState(ModelInitializationStates.JournalItemsLoaded);

                NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessJournalItemsLoadedEvent: checking for loaded journal failed", exception);
            }
        }

        /// <summary>
        /// Notifies about journal items added as new or unread. Only events with Action Add are
        /// handled, and only on services with GetState support. Each item needs a Type naming
        /// Voice, Fax or Voicemail. Voice maps to VOICEITEM with the call title, Voicemail to
        /// VOICEMSG and Fax to FAXITEM; the subject becomes the text and the item Id the EntityId.
        /// </summary>
        private void ProcessJournalItemsChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                const string type = "JournalItemsChanged";

                if (resultData.IndexOf($"type=\"{type}\"") <= -1)
                {
                    return;
                }

                if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    return;
                }

                var eventStrings = FindEvents(events, type);

                foreach (var eventString in eventStrings)
                {
                    if (eventString is null)
                    {
                        continue;
                    }

                    var jObject = JObject.Parse(eventString);

                    if (!jObject.TryGetValue("Action", out JToken jTokenAction) || jTokenAction.Value<string>() != "Add")
                    {
                        continue;
                    }

                    if (!jObject.TryGetValue("Items", out JToken jTokenItems))
                    {
                        continue;
                    }

                    foreach (var item in jTokenItems)
                    {
                        var subJObject = item.Value<JObject>();
                        bool isNew;
                        if (subJObject.TryGetValue("New", out JToken jTokenNew))
                        {
                            isNew = jTokenNew.Value<bool>();
                        }
                        else
                        {
                            isNew = false;
                        }

                        bool isUnRead;
                        if (subJObject.TryGetValue("Unread", out JToken jTokenUnread))
                        {
                            isUnRead = jTokenUnread.Value<bool>();
                        }
                        else
                        {
                            isUnRead = false;
                        }

                        // Items that are neither new nor unread produce no notification; a missing
                        // flag counts as false.
                        if (!isNew && !isUnRead)
                        {
                            continue;
                        }

                        string typeString;
                        if (subJObject.TryGetValue("Type", out JToken jTokenType))
                        {
                            typeString = jTokenType.Value<string>();
                        }
                        else
                        {
                            typeString = string.Empty;
                        }

                        if (string.IsNullOrEmpty(typeString))
                        {
                            continue;
                        }

                        // Enum.TryParse is case-sensitive here and also accepts numeric strings,
                        // which then still have to pass the Voice, Fax and Voicemail filter below.
                        if (!Enum.TryParse(jTokenType.Value<string>(), out ConversationTypes conversationType))
                        {
                            continue;
                        }

                        if (!new[] { ConversationTypes.Voice, ConversationTypes.Fax, ConversationTypes.Voicemail }.Contains(conversationType))
                        {
                            continue;
                        }

                        string subject;
                        if (subJObject.TryGetValue("Subject", out JToken jTokenSubject))
                        {
                            subject = jTokenSubject.Value<string>();
                        }
                        else
                        {
                            subject = string.Empty;
                        }

                        var pnType = 0;
                        var title = string.Empty;

                        if (conversationType == ConversationTypes.Voice)
                        {
                            pnType = (int)PNMessageTypes.VOICEITEM;
                            title = Texts.ViewSettings_PushNotificationsMessageTypeCall;
                        }
                        else if (conversationType == ConversationTypes.Voicemail)
                        {
                            pnType = (int)PNMessageTypes.VOICEMSG;
                            title = Texts.ViewSettings_PushNotificationsMessageTypeVoicemail;
                        }
                        else if (conversationType == ConversationTypes.Fax)
                        {
                            pnType = (int)PNMessageTypes.FAXITEM;
                            title = Texts.ViewSettings_PushNotificationsMessageTypeFax;
                        }

                        string messageId;
                        if (subJObject.TryGetValue("Id", out JToken jTokenId))
                        {
                            messageId = jTokenId.Value<string>();
                        }
                        else
                        {
                            messageId = string.Empty;
                        }

                        var placeholders = new Dictionary<string, string>
                        {
                            ["TargetTab"] = ((int)Tabs.JournalItems).ToString(),
                            ["MessageType"] = pnType.ToString(),
                            ["EntityId"] = messageId
                        };

                        if (ShouldShowInAppNotification())
                        {
                            LocalNotifications.LocalNotifications.Instance.ShowNotification(title, subject, placeholders);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessJournalItemsChangedEvent: checking for changed journal items failed", exception);
            }
        }

        /// <summary>
        /// Marks patterns as loaded, releases actions deferred on PatternsLoaded and sets
        /// Connected, in that order.
        /// </summary>
        private void ProcessPatternsLoadedEvent(string resultData)
        {
            try
            {
                if (resultData.IndexOf("type=\"PatternsLoaded\"") <= -1)
                {
                    return;
                }

                ModelInitializationState |= ModelInitializationStates.PatternsLoaded;

                ExecuteOnState(ModelInitializationStates.PatternsLoaded);

                NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessPatternsLoadedEvent: checking for loaded patterns failed", exception);
            }
        }

        /// <summary>
        /// A ReloginNeeded event anywhere in the batch logs the user out through Logout.
        /// </summary>
        private void ProcessReloginNeededEvent(string resultData)
        {
            try
            {
                if (resultData.IndexOf("type=\"ReloginNeeded\"") <= -1)
                {
                    return;
                }

                Logout();
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessReloginNeededEvent: checking for relogin needed failed", exception);
            }
        }

        /// <summary>
        /// Returns the Data attribute of each Event whose Type attribute equals eventType, in
        /// document order. An event without Data yields a null entry, which callers skip. A null
        /// events array throws, and the callers' catch blocks log that.
        /// </summary>
        private List<string> FindEvents(IEnumerable<XElement> events, string eventType)
        {
            return events.Where(n => (n.Attribute(nameType)?.Value == eventType)).Select(n => (n.Attribute(nameData)?.Value)).ToList();
        }

        /// <summary>
        /// Serializes the whole Result to JSON, whatever its result code, and passes it as the only
        /// argument of the JavaScript function onServerEvent.
        /// </summary>
        private void DeliverEventToWebView(Result e)
        {
            var eventString = JsonConvert.SerializeObject(e);
            NavigationManager.Instance.EvaluateJavascript("onServerEvent", new[] { eventString });
        }

        /// <summary>
        /// Runs before any static member is used, so the deferred-action registry, its lock and the
        /// XML names exist before the first ExecuteOnState call or event batch.
        /// </summary>
        static App()
        {
            executeOnStateActions = new ConcurrentDictionary<Tuple<ConnectionStates?, ModelInitializationStates?>, List<Action>>();
            executeOnStateLock = new object();

            nameData = XName.Get("Data");
            nameEvent = XName.Get("Event");
            nameId = XName.Get("Id");
            nameType = XName.Get("Type");
        }

        /// <summary>
        /// Either ContactsChanged or ContactsLoaded marks contacts as loaded, releases actions
        /// deferred on ContactsLoaded and sets Connected. Once the flag is set, new actions for
        /// that state run at once, so later events find nothing to release.
        /// </summary>
        private void ProcessContactsLoadedEvent(string resultData)
        {
            try
            {
                if ((resultData.IndexOf("type=\"ContactsChanged\"") <= -1) && (resultData.IndexOf("type=\"ContactsLoaded\"") <= -1))
                {
                    return;
                }

                ModelInitializationState |= ModelInitializationStates.ContactsLoaded;

                ExecuteOnState(ModelInitializationStates.ContactsLoaded);

                NavigationManager.Instance.SetConnectionState(ConnectionStates.Connected);
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessContactsLoadedEvent: checking for loaded contacts failed", exception);
            }
        }

        /// <summary>
        /// Updates the picture cache for each PictureChanged or SelfChanged event from its Id and
        /// Picture fields. Unlike FindEvents, the attributes here are read without null checks, so
        /// an event lacking Type or Data ends the whole update and is logged.
        /// </summary>
        private void ProcessPictureChangedEvent(string resultData, IEnumerable<XElement> events)
        {
            try
            {
                if ((resultData.IndexOf("type=\"PictureChanged\"") <= -1) && (resultData.IndexOf("type=\"SelfChanged\"") <= -1))
                {
                    return;
                }

                var eventStrings = events
                    .Where(n => n.Attribute(nameType).Value == "PictureChanged" || n.Attribute(nameType).Value == "SelfChanged")
                    .Select(n => (n.Attribute(nameData).Value))
                    .ToList();

                foreach (var eventString in eventStrings)
                {
                    var jObject = JObject.Parse(eventString);

                    PictureCache.Instance.UpdateContactPicture(jObject.Value<string>("Id"), jObject.Value<string>("Picture"));
                }
            }
            catch (Exception exception)
            {
                LogUncategorized.Instance.Write(() => "App.ProcessPictureChangedEvent: updating contact pictures failed", exception);
            }
        }

        /// <summary>
        /// Stores the target tab, the message type and, when it is not null, the entity id in their
        /// read-once properties, then asks NavigationManager to initialise the tab. A null entityId
        /// keeps any id already stored.
        /// </summary>
        public static void NavigateToView(Tabs tab, PNMessageTypes messageType, string entityId)
        {
            InitialTab = tab;
            OpenedWithPushNotificationMessageType = messageType;

            if (entityId != null)
            {
                OpenedWithPushNotificationMessageId = entityId;
            }

            NavigationManager.Instance.InitTab(true);
        }


        /// <summary>
        /// Marks the stored credential invalid, sets
        /// ShouldDisplayPermissionSettingsDialogForNotifications, stops the call service and stores
        /// the logged-out credential with the client API URL. It then cleans up server
        /// communication and shows the connect view without automatic authentication. The cleanup
        /// waits for the settings write, but as async void the caller already continues at that
        /// await.
        /// </summary>
        public static async void Logout()
        {
            Settings.Settings.WebAppCredentialValid = false;
            Settings.Settings.ShouldDisplayPermissionSettingsDialogForNotifications = true;

            CallService.Instance.Stop();

            await Settings.Settings.SetLoggedOutUserCredential(ServerCommunicationManagement.Instance.CheckClientApiUrl());
            ServerCommunicationManagement.Instance.CleanUp();

            NavigationManager.Instance.DisplayViewConnect(authenticateOnAppearing: false);
        }

        /// <summary>
        /// When the network comes back, all web views are reloaded with argument true. Losing the
        /// network does nothing, and any exception is swallowed.
        /// </summary>
        private void NetworkReachability_Changed(object sender, NetworkReachabilityEventArgs e)
        {
            try
            {
                LogNetworkReachability.Instance.Write(() => $"App.NetworkReachability_Changed. Connected = [{e.Connected}].");

                if (e.Connected)
                {
                    NavigationManager.Instance.ReloadWebViews(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Platform tests used by CallCollectionChangedHandler to decide whether the app is in the
        /// background.
        /// </summary>
        bool IsAndroid => Device.RuntimePlatform.Equals(Device.Android);
        bool Is_iOS => Device.RuntimePlatform.Equals(Device.iOS);
    }
}
