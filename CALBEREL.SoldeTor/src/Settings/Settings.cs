/*
 * Keeps the app's persisted settings as static properties over three stores: the Xamarin.Forms
 * application Properties dictionary through GetValue and SetValue, SecureStorage through
 * GetValueSecure and SetValueSecureAsync, and the GetValuePreferences and SetValuePreferences
 * pair. The static constructor loads the secure values once into backing fields. After that,
 * secure getters return those fields, and the async Set methods write storage first and then
 * assign the field. Many other properties cache lazily in a nullable or string field on first
 * read, and use the property name as their storage key through CallerMemberName. Writes skip equal
 * values and raise PropertyChanged with the key. Writes to the Properties dictionary also start a
 * delayed save, coordinated through the shared saving flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using SoldeTor.Utility;

namespace CALBEREL.SoldeTor.Settings
{
    public static partial class Settings
    {
        /// <summary>
        /// Set when ScheduleSaveProperties starts a delayed save, and cleared in the save
        /// continuation's finally block. While it is set, further calls return without scheduling
        /// another save. It is volatile because a thread-pool continuation clears it while other
        /// threads read it.
        /// </summary>
        private static volatile Boolean saving=false;

        #region Events
        /// <summary>
        /// Raised with the storage key after SetValue changes the Properties dictionary, or after
        /// SetValueSecureAsync completes a SecureStorage write. Equal values, paused-app skips and
        /// failed secure writes raise nothing.
        /// </summary>
        public static event Action<String> PropertyChanged;
        #endregion

        #region Ctor

        /// <summary>
        /// Runs once, before the first use of any Settings member, so every secure backing field is
        /// filled before a getter can return it.
        /// </summary>
        static Settings()
        {
            Init();
        }

        /// <summary>
        /// Each secure read passes an explicit key, because CallerMemberName would otherwise supply
        /// "Init" as the key. Each read blocks on SecureStorage, and any failure yields the given
        /// default. The null-coalescing fallbacks keep the credential and URL fields non-null even
        /// when the default constant is null.
        /// </summary>
        private static void Init()
        {
            _webAppCredentialPassword = GetValueSecure(Base.Settings.DEFAULTS_WEBAPP_CREDENTIAL_PASSWORD, "WebAppCredentialPassword") ?? String.Empty;
            _loggedOutUserCredential = GetValueSecure(UserCredential.Empty, "LoggedOutUserCredential") ?? UserCredential.Empty;
            _webAppCredentialUserName = GetValueSecure(Base.Settings.DEFAULTS_WEBAPP_CREDENTIAL_USERNAME, "WebAppCredentialUserName") ?? String.Empty;
            _webAppUrl = GetValueSecure(Base.Settings.DEFAULTS_WEBAPP_URL, "WebAppUrl") ?? String.Empty;
            // No fallback is applied on this line. A null result is handled after the device id,
            // where the default is written back to SecureStorage.
            _webAppClientIdentificator = GetValueSecure(Base.Settings.DEFAULTS_WEBAPP_CLIENTIDENTIFICATOR, "WebAppClientIdentificator");
            _softPhoneSessionId = GetValueSecure(String.Empty, "SoftPhoneSessionId");
            _softphoneUserGuid = GetValueSecure(String.Empty, "SoftphoneUserGuid");
            // Token.CreateEmpty supplies the value used when no token is stored or the stored text
            // cannot be converted.
            _softphoneUserToken = GetValueSecure(Token.CreateEmpty(), "SoftphoneUserToken");
            _serviceVersionRaw = GetValueSecure(String.Empty, "ServiceVersionRaw");
            // A missing, unparsable or all-zero stored id gets a fresh Guid. Example: with nothing
            // stored, the read returns the string form of Guid.Empty, TryParse succeeds with
            // Guid.Empty, and the second test sends it into the branch. When TryParse fails, the
            // out field is left as Guid.Empty.
            if (!Guid.TryParse(GetValueSecure(Guid.Empty.ToString(), "DeviceGuid"), out _deviceGuid)||_deviceGuid==Guid.Empty)
            {
                // SetDeviceGuid stores the new id under "DeviceGuid" as a string, then assigns the
                // backing field.
                SetDeviceGuid(Guid.NewGuid());
            }

            // Taken only when the secure read produced null. The default identifier is then
            // written to SecureStorage and waited for, so the field is set before the constructor
            // returns.
            if (_webAppClientIdentificator == null)
            {
                String newValue = Base.Settings.DEFAULTS_WEBAPP_CLIENTIDENTIFICATOR;
                // Task.WaitAll blocks whatever thread triggered the static constructor until the
                // write ends. SetWebAppClientIdentificator swallows its storage errors internally,
                // so this wait does not throw because of them.
                Task.WaitAll(SetWebAppClientIdentificator(newValue));
                _webAppClientIdentificator = newValue;
            }

            //Load cached chat messages
            _cachedChatMessages = GetValueSecure(new Dictionary<String, String>(), "CachedChatMessages") ?? new Dictionary<String, String>();
        }

        #endregion

        #region SoldeTor, Main

        /// <summary>
        /// Not cached: every read goes to the Properties dictionary under the key "Build" and
        /// yields 0 when absent. The setter passes the current value as the old value, so setting
        /// the same build number causes no write, event or save.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Int32 Build
        {
            get => GetValue(0);
            set => SetValue(value, Build);
        }

        /// <summary>
        /// Holds the dictionary loaded by Init, or the last instance passed to
        /// SetCachedChatMessages. The getter hands out this same instance, not a copy.
        /// </summary>
        private static Dictionary<string, string> _cachedChatMessages;

        public static Dictionary<string, string> CachedChatMessages
        {
            get => _cachedChatMessages;
        }
        /// <summary>
        /// Object.Equals on dictionaries compares references. A new instance is therefore always
        /// written, while passing back the cached instance after changing it writes nothing.
        /// Dictionary&lt;String,String&gt; implements ISerializable, so SetValueSecureAsync stores
        /// it as JSON and Init reads it back through JsonConvert.
        /// </summary>
        public static async Task SetCachedChatMessages(Dictionary<string,string> newValue)
        {
            await SetValueSecureAsync(newValue, _cachedChatMessages, "CachedChatMessages");
            // The field changes even when the write was skipped or failed, because
            // SetValueSecureAsync swallows every error and returns normally.
            _cachedChatMessages = newValue;
        }


        /// <summary>
        /// Not cached: each read goes to the Properties dictionary under the property's own name
        /// and falls back to the Base.Settings default when the key is absent.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean HideInfoCallAnnouoncement
        {
            get => GetValue(Base.Settings.DEFAULTS_HIDEINFOCALLANNOUONCEMENT);
            set => SetValue(value, HideInfoCallAnnouoncement);
        }

        #endregion

        #region SoldeTor, Main.Diagnostics

        /// <summary>
        /// Null means "not loaded yet". The first read fills it from GetValuePreferences, and later
        /// reads return it without touching the store.
        /// </summary>
        public static Boolean? _loggingEnabledForLogin;
        /// <summary>
        /// The setter calls the getter first, which loads the stored value if needed, and passes
        /// that value as the old value to SetValuePreferences. The cache is assigned only
        /// afterwards.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForLogin
        {
            get
            {
                if (!_loggingEnabledForLogin.HasValue)
                {
                    _loggingEnabledForLogin = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORLOGIN);
                }
                return _loggingEnabledForLogin.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForLogin);
                _loggingEnabledForLogin = value;
            }
        }

        /// <summary>
        /// Same lazy preferences-backed pattern as the login flag, keyed by
        /// "LoggingEnabledForNetworkReachability" and defaulting to its own Base.Settings constant.
        /// </summary>
        public static Boolean? _loggingEnabledForNetworkReachability;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForNetworkReachability
        {
            get
            {
                if (!_loggingEnabledForNetworkReachability.HasValue)
                {
                    _loggingEnabledForNetworkReachability = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORNETWORKREACHABILITY);
                }
                return _loggingEnabledForNetworkReachability.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForNetworkReachability);
                _loggingEnabledForNetworkReachability = value;
            }
        }


        /// <summary>
        /// Lazily loaded from the preferences pair under this property's name. Once loaded, the
        /// value stays in the nullable field for the life of the process.
        /// </summary>
        public static Boolean? _loggingEnabledForPushNotifications;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForPushNotifications
        {
            get
            {
                if (!_loggingEnabledForPushNotifications.HasValue)
                {
                    _loggingEnabledForPushNotifications = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORPUSHNOTIFICATIONS);
                }
                return _loggingEnabledForPushNotifications.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForPushNotifications);
                _loggingEnabledForPushNotifications = value;
            }
        }

        /// <summary>
        /// Server-event logging flag. It follows the same preferences-backed cache, so a read after
        /// a set returns the cached value without another store access.
        /// </summary>
        public static Boolean? _loggingEnabledForServerEvents;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForServerEvents
        {
            get
            {
                if (!_loggingEnabledForServerEvents.HasValue)
                {
                    _loggingEnabledForServerEvents = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORSERVEREVENTS);
                }
                return _loggingEnabledForServerEvents.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForServerEvents);
                _loggingEnabledForServerEvents = value;
            }
        }

        /// <summary>
        /// Catch-all logging flag, loaded once from the preferences pair with its own Base.Settings
        /// default.
        /// </summary>
        public static Boolean? _loggingEnabledForUncategorized;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForUncategorized
        {
            get
            {
                if (!_loggingEnabledForUncategorized.HasValue)
                {
                    _loggingEnabledForUncategorized = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORUNCATEGORIZED);
                }
                return _loggingEnabledForUncategorized.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForUncategorized);
                _loggingEnabledForUncategorized = value;
            }
        }

        /// <summary>
        /// Softphone logging flag, stored through the preferences pair and cached after the first
        /// access.
        /// </summary>
        public static Boolean? _loggingEnabledForSoftphone;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean LoggingEnabledForSoftphone
        {
            get
            {
                if (!_loggingEnabledForSoftphone.HasValue)
                {
                    _loggingEnabledForSoftphone = GetValuePreferences(Base.Settings.DEFAULTS_LOGGING_ENABLEDFORSOFTPHONE);
                }
                return _loggingEnabledForSoftphone.Value;
            }
            set
            {
                SetValuePreferences(value, LoggingEnabledForSoftphone);
                _loggingEnabledForSoftphone = value;
            }
        }

        #endregion

        #region SoldeTor, Main.Notifications

        /// <summary>
        /// The push-notification type switches use the Properties dictionary rather than the
        /// preferences pair. Each is read once into its nullable field and then served from it.
        /// GetEnabledPushMessageTypes reads all six.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeCallEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeCallEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeCallEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeCallEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_CALL_ENABLED);
                }
                return _pushNotificationsMessageTypeCallEnabled.Value;
            }
            set
            {
                // SetValue raises PropertyChanged with "PushNotificationsMessageTypeCallEnabled"
                // and starts a save only when the value differs from the current one.
                SetValue(value, PushNotificationsMessageTypeCallEnabled);
                _pushNotificationsMessageTypeCallEnabled = value;
            }
        }

        /// <summary>
        /// Fax switch, loaded once from the Properties dictionary with its Base.Settings default.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeFaxEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeFaxEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeFaxEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeFaxEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_FAX_ENABLED);
                }
                return _pushNotificationsMessageTypeFaxEnabled.Value;
            }
            set
            {
                SetValue(value, PushNotificationsMessageTypeFaxEnabled);
                _pushNotificationsMessageTypeFaxEnabled = value;
            }
        }

        /// <summary>
        /// IM switch, cached in the same way as the call and fax switches.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeIMEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeIMEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeIMEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeIMEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_IM_ENABLED);
                }
                return _pushNotificationsMessageTypeIMEnabled.Value;
            }
            set
            {
                SetValue(value, PushNotificationsMessageTypeIMEnabled);
                _pushNotificationsMessageTypeIMEnabled = value;
            }
        }

        /// <summary>
        /// Meeting switch. GetEnabledPushMessageTypes also requires a passing service-version check
        /// before it uses this value.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeMeetingEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeMeetingEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeMeetingEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeMeetingEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_MEETING_ENABLED);
                }
                return _pushNotificationsMessageTypeMeetingEnabled.Value;
            }
            set
            {
                SetValue(value, PushNotificationsMessageTypeMeetingEnabled);
                _pushNotificationsMessageTypeMeetingEnabled = value;
            }
        }

        /// <summary>
        /// Reminder switch, cached in the Properties-backed pattern and gated by the same
        /// service-version check when push types are built.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeReminderEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeReminderEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeReminderEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeReminderEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_REMINDER_ENABLED);
                }
                return _pushNotificationsMessageTypeReminderEnabled.Value;
            }
            set
            {
                SetValue(value, PushNotificationsMessageTypeReminderEnabled);
                _pushNotificationsMessageTypeReminderEnabled = value;
            }
        }

        /// <summary>
        /// Voicemail switch, loaded once from the Properties dictionary and included in the push
        /// types whenever it is true.
        /// </summary>
        public static Boolean? _pushNotificationsMessageTypeVoicemailEnabled;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean PushNotificationsMessageTypeVoicemailEnabled
        {
            get
            {
                if (!_pushNotificationsMessageTypeVoicemailEnabled.HasValue)
                {
                    _pushNotificationsMessageTypeVoicemailEnabled = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_MESSAGETYPE_VOICEMAIL_ENABLED);
                }
                return _pushNotificationsMessageTypeVoicemailEnabled.Value;
            }
            set
            {
                SetValue(value, PushNotificationsMessageTypeVoicemailEnabled);
                _pushNotificationsMessageTypeVoicemailEnabled = value;
            }
        }

        /// <summary>
        /// The cache treats null and empty as "not loaded", so an empty stored value is read from
        /// the Properties dictionary again on every access instead of being kept.
        /// </summary>
        public static String _pushNotificationsSubscriptionId;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String PushNotificationsSubscriptionId
        {
            get
            {
                if (String.IsNullOrEmpty(_pushNotificationsSubscriptionId))
                {
                    _pushNotificationsSubscriptionId = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_SUBSCRIPTIONID);
                }
                return _pushNotificationsSubscriptionId;
            }
            set
            {
                // Null is normalized to an empty string both in storage and in the field.
                SetValue(value ?? String.Empty, PushNotificationsSubscriptionId);
                _pushNotificationsSubscriptionId = value ?? String.Empty;
            }
        }

        /// <summary>
        /// Same string cache as the foreground subscription id, under the key
        /// "PushNotificationsBackgroundSubscriptionId". An empty value is re-read on each access.
        /// </summary>
        public static String _pushNotificationsBackgroundSubscriptionId;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String PushNotificationsBackgroundSubscriptionId
        {
            get
            {
                if (String.IsNullOrEmpty(_pushNotificationsBackgroundSubscriptionId))
                {
                    _pushNotificationsBackgroundSubscriptionId = GetValue(Base.Settings.DEFAULTS_PUSHNOTIFICATIONS_BACKGROUND_SUBSCRIPTIONID);
                }
                return _pushNotificationsBackgroundSubscriptionId;
            }
            set
            {
                SetValue(value ?? String.Empty, PushNotificationsBackgroundSubscriptionId);
                _pushNotificationsBackgroundSubscriptionId = value ?? String.Empty;
            }
        }

        #endregion

        #region SoldeTor, Main.SoftPhone

        /// <summary>
        /// Contact-search switch, kept in the Properties dictionary and cached after the first
        /// read.
        /// </summary>
        public static Boolean? _searchContacts;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean SearchContacts
        {
            get
            {
                if (!_searchContacts.HasValue)
                {
                    _searchContacts = GetValue(Base.Settings.DEFAULTS_CONTACTS_SEARCHCONTACTS);
                }
                return _searchContacts.Value;
            }
            set
            {
                SetValue(value, SearchContacts);
                _searchContacts = value;
            }
        }

        /// <summary>
        /// Value used when the preferences store has no entry for the softphone call options flag.
        /// </summary>
        private static readonly Boolean DEFAULTS_SETTINGS_SOFTPHONECALLOPTIONS = false;
        /// <summary>
        /// Cached through the preferences pair, with the same load-on-first-read rule as the
        /// logging flags.
        /// </summary>
        public static Boolean? _shouldDisplaySoftphoneCallOptions;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean ShouldDisplaySoftphoneCallOptions
        {
            get
            {
                if (!_shouldDisplaySoftphoneCallOptions.HasValue)
                {
                    _shouldDisplaySoftphoneCallOptions = GetValuePreferences(DEFAULTS_SETTINGS_SOFTPHONECALLOPTIONS);
                }
                return _shouldDisplaySoftphoneCallOptions.Value;
            }
            set
            {
                SetValuePreferences(value, ShouldDisplaySoftphoneCallOptions);
                _shouldDisplaySoftphoneCallOptions = value;
            }
        }

        /// <summary>
        /// This cache is private, unlike the public nullable caches above, so only the property can
        /// change it.
        /// </summary>
        private static Boolean? _userDecidedMicrophonePermissionForAndroid;
        private static readonly Boolean DEFAULTS_SETTINGS_USER_DECIDED_MICROPHONE_PERMISSION_FOR_ANDROID = false;
        /// <summary>
        /// Persisted through the preferences pair and cached after the first access. It reads false
        /// until something sets it.
        /// </summary>
        public static Boolean UserDecidedMicrophonePermissionForAndroid
        {
            get
            {
                if (!_userDecidedMicrophonePermissionForAndroid.HasValue)
                {
                    _userDecidedMicrophonePermissionForAndroid = GetValuePreferences(DEFAULTS_SETTINGS_USER_DECIDED_MICROPHONE_PERMISSION_FOR_ANDROID);
                }
                return _userDecidedMicrophonePermissionForAndroid.Value;
            }
            set
            {
                SetValuePreferences(value, UserDecidedMicrophonePermissionForAndroid);
                _userDecidedMicrophonePermissionForAndroid = value;
            }
        }


        /// <summary>
        /// Private cache, loaded from the preferences pair on first read, with false as its
        /// default.
        /// </summary>
        private static Boolean? _userDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid;
        private static readonly Boolean DEFAULTS_SETTINGS_USER_DECIDED_IGNORE_BACKGROUND_DATA_RESTRICTIONS_PERMISSION_FOR_ANDROID = false;
        /// <summary>
        /// Same pattern as the microphone flag, keyed by this property's full name.
        /// </summary>
        public static Boolean UserDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid
        {
            get
            {
                if (!_userDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid.HasValue)
                {
                    _userDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid = GetValuePreferences(DEFAULTS_SETTINGS_USER_DECIDED_IGNORE_BACKGROUND_DATA_RESTRICTIONS_PERMISSION_FOR_ANDROID);
                }
                return _userDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid.Value;
            }
            set
            {
                SetValuePreferences(value, UserDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid);
                _userDecidedIgnoreBackgroundDataRestrictionsPermissionForAndroid = value;
            }
        }

        /// <summary>
        /// Private cache for the Bluetooth flag, loaded once through the preferences pair.
        /// </summary>
        private static Boolean? _userDecidedBluetoothPermissionForAndroid;
        private static readonly Boolean DEFAULTS_SETTINGS_USER_DECIDED_BLUETOOTH_PERMISSION_FOR_ANDROID = false;
        /// <summary>
        /// Reads false until set. The setter passes the current value so SetValuePreferences
        /// receives both the old and the new value.
        /// </summary>
        public static Boolean UserDecidedBluetoothPermissionForAndroid
        {
            get
            {
                if (!_userDecidedBluetoothPermissionForAndroid.HasValue)
                {
                    _userDecidedBluetoothPermissionForAndroid = GetValuePreferences(DEFAULTS_SETTINGS_USER_DECIDED_BLUETOOTH_PERMISSION_FOR_ANDROID);
                }
                return _userDecidedBluetoothPermissionForAndroid.Value;
            }
            set
            {
                SetValuePreferences(value, UserDecidedBluetoothPermissionForAndroid);
                _userDecidedBluetoothPermissionForAndroid = value;
            }
        }

        /// <summary>
        /// This default is true, unlike the permission flags above, so the property reads true
        /// until something stores false.
        /// </summary>
        public static Boolean? _shouldDisplayPermissionSettingsDialogForNotifications;
        private static readonly Boolean DEFAULTS_SETTINGS_DISPLAYPERMISSIONSETTINGS_FOR_NOTIFICATIONS = true;
        public static Boolean ShouldDisplayPermissionSettingsDialogForNotifications
        {
            get
            {
                if (!_shouldDisplayPermissionSettingsDialogForNotifications.HasValue)
                {
                    _shouldDisplayPermissionSettingsDialogForNotifications = GetValuePreferences(DEFAULTS_SETTINGS_DISPLAYPERMISSIONSETTINGS_FOR_NOTIFICATIONS);
                }
                return _shouldDisplayPermissionSettingsDialogForNotifications.Value;
            }
            set
            {
                SetValuePreferences(value, ShouldDisplayPermissionSettingsDialogForNotifications);
                _shouldDisplayPermissionSettingsDialogForNotifications = value;
            }
        }

        #endregion

        #region SoldeTor, Main.SoftPhone.Media

        /// <summary>
        /// Kept in the Properties dictionary with an empty default. As with the other string
        /// caches, an empty value is never kept, so each read while empty goes back to the store.
        /// </summary>
        public static String _serviceVersion;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String ServiceVersion
        {
            get
            {
                if (String.IsNullOrEmpty(_serviceVersion))
                {
                    _serviceVersion = GetValue(String.Empty);
                }
                return _serviceVersion;
            }
            set
            {
                SetValue(value ?? String.Empty, ServiceVersion);
                _serviceVersion = value ?? String.Empty;
            }
        }

        /// <summary>
        /// Stored through the preferences pair. Null is written as an empty string, and an empty
        /// value is re-read on each access.
        /// </summary>
        public static String _stunTurnServers;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String StunTurnServers
        {
            get
            {
                if (String.IsNullOrEmpty(_stunTurnServers))
                {
                    _stunTurnServers = GetValuePreferences(String.Empty);
                }
                return _stunTurnServers;
            }
            set
            {
                SetValuePreferences(value ?? String.Empty, StunTurnServers);
                _stunTurnServers = value ?? String.Empty;
            }
        }

        /// <summary>
        /// Init fills this from SecureStorage. The getter reads SecureStorage again under the key
        /// "ServiceVersionRaw" only while the field is null or empty, and it blocks on each such
        /// read.
        /// </summary>
        public static String _serviceVersionRaw;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String ServiceVersionRaw
        {
            get
            {
                if (String.IsNullOrEmpty(_serviceVersionRaw))
                {
                    _serviceVersionRaw = GetValueSecure(String.Empty);
                }
                return _serviceVersionRaw;
            }
        }
        /// <summary>
        /// Writes to SecureStorage first and then assigns the field. The assignment also happens
        /// when the write was skipped, for example while the app is paused.
        /// </summary>
        public static async Task SetServiceVersionRaw(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _serviceVersionRaw, "ServiceVersionRaw");
            _serviceVersionRaw = newValue;
        }

        /// <summary>
        /// Default of 14, used when the preferences store holds no value for AudioInputFlags.
        /// </summary>
        private static readonly Int32 DEFAULT_AUDIOINPUTFLAGS = 14;
        public static Int32? _audioInputFlags;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Int32 AudioInputFlags
        {
            get
            {
                if (!_audioInputFlags.HasValue)
                {
                    _audioInputFlags = GetValuePreferences(DEFAULT_AUDIOINPUTFLAGS);
                }
                return _audioInputFlags.Value;
            }
            set
            {
                SetValuePreferences(value, AudioInputFlags);
                _audioInputFlags = value;
            }
        }

        /// <summary>
        /// Default of 0, used when the preferences store holds no value for AudioOutputFlags.
        /// </summary>
        private static readonly Int32 DEFAULT_AUDIOOUTPUTFLAGS = 0;
        public static Int32? _audioOutputFlags;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Int32 AudioOutputFlags
        {
            get
            {
                if (!_audioOutputFlags.HasValue)
                {
                    _audioOutputFlags = GetValuePreferences(DEFAULT_AUDIOOUTPUTFLAGS);
                }
                return _audioOutputFlags.Value;
            }
            set
            {
                SetValuePreferences(value, AudioOutputFlags);
                _audioOutputFlags = value;
            }
        }

        #endregion

        #region SoldeTor, Main.WebApp

        /// <summary>
        /// Each secure value in this region follows one pattern. Init loads the field, the property
        /// returns it without touching storage, and the matching async Set method writes
        /// SecureStorage and then assigns the field.
        /// </summary>
        private static String _webAppClientIdentificator;
        public static String WebAppClientIdentificator
        {
            get => _webAppClientIdentificator;
        }
        /// <summary>
        /// The old value comes from the field, so storing the same string again is skipped before
        /// SecureStorage is called.
        /// </summary>
        public static async Task SetWebAppClientIdentificator(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _webAppClientIdentificator, "WebAppClientIdentificator");
            _webAppClientIdentificator = newValue;
        }

        private static String _webAppCredentialPassword;
        public static String WebAppCredentialPassword
        {
            get => _webAppCredentialPassword;
        }
        /// <summary>
        /// Kept only in SecureStorage. SetLoggedOutUserCredential copies this field into the saved
        /// credential.
        /// </summary>
        public static async Task SetWebAppCredentialPassword(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _webAppCredentialPassword, "WebAppCredentialPassword");
            _webAppCredentialPassword = newValue;
        }

        private static String _softPhoneSessionId;
        public static String SoftPhoneSessionId
        {
            get => _softPhoneSessionId;
        }
        /// <summary>
        /// The session id is written under "SoftPhoneSessionId" and then cached. A failed write
        /// still updates the field.
        /// </summary>
        public static async Task SetSoftPhoneSessionId(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _softPhoneSessionId, "SoftPhoneSessionId");
            _softPhoneSessionId = newValue;
        }

        private static String _softphoneUserGuid;
        public static String SoftphoneUserGuid
        {
            get => _softphoneUserGuid;
        }
        /// <summary>
        /// Written together with the user guid by SetSoftPhoneCredential.
        /// </summary>
        private static Token _softphoneUserToken;
        public static Token SoftphoneUserToken
        {
            get => _softphoneUserToken;
        }

        /// <summary>
        /// Writes the guid first and the token second, each awaited and each skipped on its own
        /// when equal. A failure in the first write does not stop the second, because
        /// SetValueSecureAsync catches its errors. Whether the token is stored as JSON or through
        /// ToString depends on whether Token implements ISerializable.
        /// </summary>
        public static async Task SetSoftPhoneCredential(String newUserGuidValue, Token newUserTokenValue)
        {
            await SetValueSecureAsync(newUserGuidValue ?? String.Empty, _softphoneUserGuid, "SoftphoneUserGuid");
            _softphoneUserGuid = newUserGuidValue;
            await SetValueSecureAsync(newUserTokenValue, _softphoneUserToken, "SoftphoneUserToken");
            _softphoneUserToken = newUserTokenValue;
        }

        private static UserCredential _loggedOutUserCredential;
        public static UserCredential LoggedOutUserCredential
        {
            get => _loggedOutUserCredential;
        }
        /// <summary>
        /// Builds a new UserCredential from the cached user name, password, both push subscription
        /// ids, the device id and the given serviceUrl, then stores it securely. The subscription
        /// ids come from their lazy fields rather than the properties, so they hold whatever has
        /// been loaded or set so far in this process.
        /// </summary>
        public static async Task SetLoggedOutUserCredential(String serviceUrl)
        {
            var newCredential=new UserCredential(_webAppCredentialUserName, _webAppCredentialPassword, serviceUrl, _pushNotificationsSubscriptionId, _pushNotificationsBackgroundSubscriptionId, _deviceGuid);
            await SetValueSecureAsync(newCredential, _loggedOutUserCredential, "LoggedOutUserCredential");
            _loggedOutUserCredential = newCredential;
        }
        /// <summary>
        /// Replaces the stored credential with UserCredential.Empty. If the cached credential
        /// already equals it, nothing is written.
        /// </summary>
        public static async Task ClearLoggedOutUserCredential()
        {
            UserCredential newCredential = UserCredential.Empty;
            await SetValueSecureAsync(newCredential, _loggedOutUserCredential, "LoggedOutUserCredential");
            _loggedOutUserCredential = newCredential;
        }

        private static Guid _deviceGuid;
        public static Guid DeviceGuid
        {
            get => _deviceGuid;
        }
        /// <summary>
        /// Stored as its string form. Init therefore reads it back as a string and rebuilds it with
        /// Guid.TryParse.
        /// </summary>
        public static async Task SetDeviceGuid(Guid newValue)
        {
            await SetValueSecureAsync(newValue.ToString(), _deviceGuid.ToString(), "DeviceGuid");
            _deviceGuid = newValue;
        }

        private static String _webAppCredentialUserName;
        public static String WebAppCredentialUserName
        {
            get => _webAppCredentialUserName;
        }
        /// <summary>
        /// Writes the user name under "WebAppCredentialUserName" and then caches it. This cached
        /// value is also used by SetLoggedOutUserCredential.
        /// </summary>
        public static async Task SetWebAppCredentialUserName(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _webAppCredentialUserName, "WebAppCredentialUserName");
            _webAppCredentialUserName = newValue;
        }

        /// <summary>
        /// The getter reads only the Properties dictionary. The setter also writes IsLoggedOn with
        /// the same value, so both stores change together.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean WebAppCredentialValid
        {
            get => GetValue(Base.Settings.DEFAULTS_WEBAPP_CREDENTIAL_VALID);
            set
            {
                SetValue(value, WebAppCredentialValid);
                // IsLoggedOn lives in the preferences store. Its setter passes the current
                // IsLoggedOn value as the old value.
                IsLoggedOn = value;
            }
        }

        /// <summary>
        /// Uses the same default constant as WebAppCredentialValid but reads the preferences store,
        /// uncached, on every access.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean IsLoggedOn
        {
            get => GetValuePreferences(Base.Settings.DEFAULTS_WEBAPP_CREDENTIAL_VALID);
            set => SetValuePreferences(value, IsLoggedOn);
        }

        /// <summary>
        /// Reads true until some code stores another value under "IsFirstStart" in the Properties
        /// dictionary.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean IsFirstStart
        {
            get => GetValue(true);
            set => SetValue(value, IsFirstStart);
        }

        private static String _webAppUrl;
        public static String WebAppUrl
        {
            get => _webAppUrl;
        }
        /// <summary>
        /// Writes the URL under "WebAppUrl" and then caches it. A null argument is written as an
        /// empty string.
        /// </summary>
        public static async Task SetWebAppUrl(String newValue)
        {
            await SetValueSecureAsync(newValue ?? String.Empty, _webAppUrl, "WebAppUrl");
            _webAppUrl = newValue;
        }

        /// <summary>
        /// Unlike WebAppUrl, which is in SecureStorage, this URL lives in the Properties dictionary
        /// and is read on every access, with a Base.Settings default.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static String WebServiceUrl
        {
            get => GetValue(Base.Settings.DEFAULTS_WEBSERVICE_URL);
            set => SetValue(value ?? String.Empty, WebServiceUrl);
        }

        /// <summary>
        /// This property has no setter. OverrideUseAndroidConnectionService writes it, always with
        /// true. Each read blocks on SecureStorage and returns false when the value is absent or
        /// cannot be converted.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean UseAndroidConnectionServiceOverride
        {
            get => GetValueSecure(false);
        }
        /// <summary>
        /// Uncached: every read blocks on SecureStorage. The setter calls SetValueSecureAsync under
        /// the property's own name and does not await it, calling Forget on the task instead.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean UseAndroidConnectionService
        {
            get => GetValueSecure(false);
            set => SetValueSecureAsync(value, UseAndroidConnectionService).Forget();
        }

        /// <summary>
        /// Override the setting UseAndroidConnectionService permanently
        /// </summary>
        /// <param name="value">true or false</param>
        /// <returns>A <see cref="Task"/> representing the async operation</returns>
        public static async Task OverrideUseAndroidConnectionService(Boolean value)
        {
            // The override flag is written first, then the value. Both old values come from
            // blocking secure reads of the current settings.
            await SetValueSecureAsync(true, UseAndroidConnectionServiceOverride, "UseAndroidConnectionServiceOverride");
            await SetValueSecureAsync(value, UseAndroidConnectionService, "UseAndroidConnectionService");
        }


        /// <summary>
        /// Read-only flag. It is written only by OverrideUseAndroidVoiceCommunication, and it reads
        /// false when absent.
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean UseAndroidVoiceCommunicationOverride
        {
            get => GetValueSecure(false);
        }

        /// <summary>
        /// Same uncached, non-awaited secure pattern as UseAndroidConnectionService, keyed by
        /// "UseAndroidVoiceCommunication".
        /// </summary>
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean UseAndroidVoiceCommunication
        {
            get => GetValueSecure(false);
            set => SetValueSecureAsync(value, UseAndroidVoiceCommunication).Forget();
        }

        /// <summary>
        /// Override the setting UseAndroidVoiceCommunication permanently
        /// </summary>
        /// <param name="value">true or false</param>
        /// <returns>A <see cref="Task"/> representing the async operation</returns>
        public static async Task OverrideUseAndroidVoiceCommunication(Boolean value)
        {
            // Marks the override before storing the value, mirroring
            // OverrideUseAndroidConnectionService.
            await SetValueSecureAsync(true, UseAndroidVoiceCommunicationOverride, "UseAndroidVoiceCommunicationOverride");
            await SetValueSecureAsync(value, UseAndroidVoiceCommunication, "UseAndroidVoiceCommunication");
        }
        #endregion

        #region SoldeTor, Main methods

        /// <summary>
        /// Builds a flag set by OR-ing one PNMessageTypes member per enabled type onto the enum's
        /// default value. Example: with only the call and voicemail switches on, the result is Call
        /// | Voicemail. Reading each switch loads it from the Properties dictionary if it is not
        /// cached yet.
        /// </summary>
        public static Atlas.PushNotifications.Client.PNMessageTypes GetEnabledPushMessageTypes()
        {
            Atlas.PushNotifications.Client.PNMessageTypes enabledPushMessageTypes = default;
            if (PushNotificationsMessageTypeCallEnabled) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.Call;
            if (PushNotificationsMessageTypeFaxEnabled) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.Fax;
            if (PushNotificationsMessageTypeIMEnabled) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.IM;
            // A meeting maps to the Meeting flag. Meetings and reminders are added only when the
            // service version check passes, so an older service never gets these types requested.
            if (PushNotificationsMessageTypeMeetingEnabled && SoldeTor.Environment.VersionInformation.Instance.CheckServiceVersion(SoldeTor.Environment.ServiceVersions.GetState)) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.Meeting;
            if (PushNotificationsMessageTypeReminderEnabled && SoldeTor.Environment.VersionInformation.Instance.CheckServiceVersion(SoldeTor.Environment.ServiceVersions.GetState)) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.Reminder;
            // Voicemail has no service-version condition.
            if (PushNotificationsMessageTypeVoicemailEnabled) enabledPushMessageTypes |= Atlas.PushNotifications.Client.PNMessageTypes.Voicemail;
            return enabledPushMessageTypes;
        }
        #endregion

        #region Base

        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        private static Boolean _useIpV6 = false;
        [SuppressMessageAttribute("garveNix", "XP0008:Avoid members with side effects when retrieving", Justification = "Value gets initialized on first call")]
        public static Boolean UseIpV6
        {
            get => GetValue(false);
            // The getter reads the app properties on every access. The setter compares against
            // the stored value and keeps this field in step.
            set { SetValue(value, UseIpV6); _useIpV6 = value; }
        }

        #endregion

        #region Support for storing values

        /// <summary>
        /// Throws NullReferenceException when there is no current application or its Properties is
        /// null, so it cannot run before the Xamarin.Forms application exists. A missing key yields
        /// defaultValue. Otherwise the runtime type of the default picks the decoding: a
        /// Dictionary&lt;String,String&gt; default means the entry is a JSON string, and anything
        /// else is cast directly.
        /// </summary>
        private static T GetValue<T>(T defaultValue, [CallerMemberName] String key = null)
        {
            if (Xamarin.Forms.Application.Current?.Properties == null) { throw new NullReferenceException("Properties is null"); }
            if (key == null) { throw new NullReferenceException("key is null"); }

            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(key)) { return defaultValue; }

            // A null default never matches this test, so a dictionary entry is decoded only when a
            // non-null dictionary is passed as default.
            if(defaultValue is Dictionary<String, String>)
            {
                return JsonConvert.DeserializeObject <T>((String)Xamarin.Forms.Application.Current.Properties[key]);
            }

            // The cast unboxes or converts by reference only, so the stored object must already be
            // of type T. For example, Build needs a boxed Int32, and any other stored type throws
            // InvalidCastException.
            return (T)Xamarin.Forms.Application.Current.Properties[key];
        }

        /// <summary>
        /// Equal values return early with no event and no save. Dictionaries are stored as JSON
        /// strings to match GetValue, and other values are stored as they are. The event fires
        /// before the asynchronous save, so handlers see the in-memory value before it reaches
        /// disk.
        /// </summary>
        private static void SetValue<T>(T valueNew, T valueOld, [CallerMemberName] String key = null)
        {
            if (Object.Equals(valueNew, valueOld)) { return; }

            if(valueNew is Dictionary<String , String>)
            {
                Xamarin.Forms.Application.Current.Properties[key]=JsonConvert.SerializeObject(valueNew);
            }
            else
            {
                Xamarin.Forms.Application.Current.Properties[key] = valueNew;
            }

            PropertyChanged?.Invoke(key);

            ScheduleSaveProperties();
        }

        /// <summary>
        /// Delays persistence: the first change starts a 500 ms delay followed by
        /// SavePropertiesAsync on the thread pool. Changes made during that delay land in the same
        /// in-memory dictionary and are written by that save.
        /// </summary>
        private static void ScheduleSaveProperties()
        {
            // While the app is paused, this call schedules nothing. The change stays only in the
            // in-memory Properties dictionary.
            if (App.Paused) { return; }

            if (saving) { return; }
            saving=true;
            Task.Delay(500).ContinueWith(async (t) =>
            {
                // Save errors are swallowed, and finally clears the flag so a later change can
                // schedule another save.
                try
                {
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
                catch { }
                finally { saving=false; }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Blocks the calling thread on SecureStorage.GetAsync via Task.WaitAll. A missing entry or
        /// any exception, including a failed conversion, yields defaultValue. Non-string types that
        /// implement ISerializable are JSON-deserialized, such as the chat dictionary. Other types
        /// go through Convert.ChangeType; for example, the stored text "True" becomes true for the
        /// Boolean flags.
        /// </summary>
        public static T GetValueSecure<T>(T defaultValue, [CallerMemberName] String key = null)
        {
            try
            {
                var getvalue = SecureStorage.GetAsync(key);
                Task.WaitAll(getvalue);
                String value = getvalue.Result;

                if (value == null) { return defaultValue; }

                if (!(defaultValue is String) && typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(typeof(T)))
                {
                    return JsonConvert.DeserializeObject<T>(value);
                }

                //use implicit conversion to the return type
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Converts the new value to the stored string: strings as they are, ISerializable types as
        /// JSON, and everything else with ToString, so a Guid or Boolean is stored in its string
        /// form. Equal values, a paused app and any storage error all return without writing and
        /// without raising PropertyChanged. Callers cannot tell these cases from success.
        /// </summary>
        public static async Task SetValueSecureAsync<T>(T valueNew, T valueOld, [CallerMemberName] String key = null)
        {
            try
            {
                if (Object.Equals(valueNew, valueOld)) { return; }

                String value=(valueNew as String) ?? (!typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(typeof(T)) ? (valueNew?.ToString()) : (JsonConvert.SerializeObject(valueNew)));
                // Callers assign their cached fields after this method returns, so a skip here
                // leaves memory and SecureStorage holding different values until the next write.
                if (App.Paused) { return;}

                try
                {
                    await SecureStorage.SetAsync(key, value);
                    // Raised only after SetAsync has completed without an exception.
                    PropertyChanged?.Invoke(key);
                }
                catch { }
            }
            catch { }
        }
        #endregion
    }
}
