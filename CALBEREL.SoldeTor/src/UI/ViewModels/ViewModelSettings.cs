/*
 * Backs a settings screen whose toggles read and write the static Settings.Settings store, and
 * pushes some of those choices to other services. Each push-notification type toggle persists its
 * flag and then calls SetMessageTypes, which turns the stored flags into a foreground mask and, on
 * iOS, a background mask, and sends each to PushNotificationsManager under its own subscription
 * id. While those requests are pending, IsEnabledPushNotifications is false; completion callbacks
 * either record the new mask or roll every toggle back to the last recorded mask. Parallel ringing
 * is read and written through SettingsProcessService, and the contact-search flag is also
 * forwarded to the web view as JavaScript.
 */
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.PushNotifications;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Navigation;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Exceptions;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	public class ViewModelSettings : ViewModelBase
	{
		#region Internals

		/// <summary>
		/// Last foreground mask known to be in effect, used as the rollback target when a server
		/// update fails.
		/// </summary>
		private PNMessageTypes activeMessageTypes;
		/// <summary>
		/// Busy gate: false from the start of SetMessageTypes until both completion flags are set,
		/// and SetMessageTypes returns early while it is false.
		/// </summary>
		private volatile bool isEnabledPushNotifications;
		/// <summary>
		/// Completion flags for the foreground and background requests of the current
		/// SetMessageTypes round; the gate reopens only when both are true.
		/// </summary>
		private bool messageTypesSetCompleted;
		private bool messageTypesBackgroundSetCompleted;
		/// <summary>
		/// Backing fields for the parallel-ringing toggle and its visibility.
		/// </summary>
		private bool _isEnabledParallelRinging;
		private bool _isVisibleParallelRinging;

		#endregion // Internals

		#region Constructor

		/// <summary>
		/// Seeds the rollback mask from the stored flags, so a failure before any success restores
		/// the state the screen opened with.
		/// </summary>
		public ViewModelSettings()
		{
			activeMessageTypes = GetMessageTypes();
			isEnabledPushNotifications = true;
		}

		#endregion // Constructor

		/// <summary>
		/// Loads the parallel-ringing state from the service; the toggle is shown only after a
		/// successful read.
		/// </summary>
		public async Task ConfigureParallelRinging()
		{
			try
			{
				IsEnabledParallelRinging = await SettingsProcessService.Instance.GetParallelRinging();
				RaisePropertyChanged(nameof(IsEnabledParallelRinging));

				IsVisibleParallelRinging = true;
			}
			catch (Exception exception)
			{
				// On any failure the error is logged and the toggle stays hidden, so the screen
				// never offers a setting it could not read.
				LogSoftphone.Instance.AddLogEntry(exception.GetTitle() + ": GetParallelRinging: " + exception.GetDisplayMessage() + " - " + exception.Message);
				IsVisibleParallelRinging = false;
			}
		}

		/// <summary>
		/// Errors are not rethrown; the user sees a generic alert instead, and callers that do not
		/// await this task learn of failures only through that alert.
		/// </summary>
		private async Task SetParallelRinging(bool enabled)
		{
			try
			{
				await SettingsProcessService.Instance.SetParallelRinging(enabled);
			}
			catch (Exception exception)
			{
				// The exception is wrapped in ExceptionApi only to borrow its alert title and
				// dismiss-button text.
				var exceptionApi = new ExceptionApi(exception.Message, exception.InnerException);
				await NavigationManager.Instance.DisplayAlert(
					exceptionApi.GetTitle(),
					Texts.ViewSettings_SetterGenericExceptionMessage,
					exceptionApi.GetDismissButtonTitle());
			}
		}

		#region GetMessageTypes

		/// <summary>
		/// Builds the foreground mask from the stored per-type flags plus version checks. Example:
		/// on Android with Call and Fax on and call announcements in use, the result is Call |
		/// CallAnnouncement | Fax.
		/// </summary>
		private PNMessageTypes GetMessageTypes()
		{
			PNMessageTypes messageTypes = PNMessageTypes.None;

			if (PushNotificationsMessageTypeCallEnabled)
			{
				messageTypes |= PNMessageTypes.Call;
			}

			// CallAnnouncement goes in the foreground mask on every non-iOS platform, and on iOS
			// only when normal pushes carry call announcements; it has no user toggle of its own.
			if (!Device.RuntimePlatform.Equals(Device.iOS) || VersionInformation.Instance.UseNormalPushesForCallAnnouncement())
			{
				if (VersionInformation.Instance.UseCallAnnouncement())
				{
					messageTypes |= PNMessageTypes.CallAnnouncement;
				}
			}

			if (PushNotificationsMessageTypeFaxEnabled)
			{
				messageTypes |= PNMessageTypes.Fax;
			}

			if (PushNotificationsMessageTypeIMEnabled)
			{
				messageTypes |= PNMessageTypes.IM;
			}

			if (PushNotificationsMessageTypeMeetingEnabled)
			{
				// Meeting and Reminder are sent only when the server passes the GetState version
				// check, so an enabled setting can still be absent from the mask.
				if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
				{
					messageTypes |= PNMessageTypes.Meeting;
				}
			}

			if (PushNotificationsMessageTypeReminderEnabled)
			{
				if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
				{
					messageTypes |= PNMessageTypes.Reminder;
				}
			}

			if (PushNotificationsMessageTypeVoicemailEnabled)
			{
				messageTypes |= PNMessageTypes.Voicemail;
			}

			return messageTypes;
		}

		/// <summary>
		/// We need to set two message types (foreground and background),
		/// because we let both Push Types end up in the same Notification Channel on Android.
		///
		/// Note: CallAnnouncement + UseNormalPushesForCallAnnouncement are never background.
		/// </summary>
		private PNMessageTypes GetMessageTypesBackground()
		{
			// Non-iOS platforms get an empty background mask.
			if (!Device.RuntimePlatform.Equals(Device.iOS))
			{
				return PNMessageTypes.None;
			}

			PNMessageTypes messageTypesBackground = PNMessageTypes.None;

			// Mirrors the foreground rule: on iOS with call announcements in use, exactly one of
			// the two masks carries CallAnnouncement, depending on
			// UseNormalPushesForCallAnnouncement.
			if (VersionInformation.Instance.UseCallAnnouncement() && !VersionInformation.Instance.UseNormalPushesForCallAnnouncement())
			{
				messageTypesBackground |= PNMessageTypes.CallAnnouncement;
			}

			if (VersionInformation.Instance.UseSoftphone())
			{
				messageTypesBackground |= PNMessageTypes.Softphone;
			}

			return messageTypesBackground;
		}

		#endregion // GetMessageTypes

		/// <summary>
		/// Platforms other than Android and iOS map to PNPlatforms.None, which is passed to the
		/// server unchanged.
		/// </summary>
		private PNPlatforms GetPlatform()
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return PNPlatforms.Android;
				case Device.iOS:
					return PNPlatforms.iOS;
				default:
					return PNPlatforms.None;
			}
		}

		#region Properties

		public bool IsConnectedToV9
		{
			get { return VersionInformation.Instance.CheckServiceVersion(ServiceVersions.WebClient); }
		}

		/// <summary>
		/// The equality check means a change notification fires only on a real transition, which
		/// drives enabling and disabling of the type toggles.
		/// </summary>
		public bool IsEnabledPushNotifications
		{
			get { return isEnabledPushNotifications; }
			private set
			{
				if (value.Equals(isEnabledPushNotifications))
				{
					return;
				}

				isEnabledPushNotifications = value; RaisePropertyChanged(nameof(IsEnabledPushNotifications));
			}
		}

		/// <summary>
		/// Each logging toggle writes straight through to the stored setting and raises a change
		/// notification only when the value actually differs.
		/// </summary>
		public bool LoggingEnabledForLogin
		{
			get { return Settings.Settings.LoggingEnabledForLogin; }
			set
			{
				if (value.Equals(Settings.Settings.LoggingEnabledForLogin))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForLogin = value; RaisePropertyChanged(nameof(LoggingEnabledForLogin));
			}
		}

		public bool LoggingEnabledForNetworkReachability
		{
			get { return Settings.Settings.LoggingEnabledForNetworkReachability; }
			set
			{
				if (value.Equals(Settings.Settings.LoggingEnabledForNetworkReachability))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForNetworkReachability = value;
				RaisePropertyChanged(nameof(LoggingEnabledForNetworkReachability));
			}
		}

		public bool LoggingEnabledForPushNotifications
		{
			get { return Settings.Settings.LoggingEnabledForPushNotifications; }
			set
			{
				if (value.Equals(Settings.Settings.LoggingEnabledForPushNotifications))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForPushNotifications = value;
				RaisePropertyChanged(nameof(LoggingEnabledForPushNotifications));
			}
		}

		public bool LoggingEnabledForServerEvents
		{
			get { return Settings.Settings.LoggingEnabledForServerEvents; }
			set
			{
				if (value.Equals(Settings.Settings.LoggingEnabledForServerEvents))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForServerEvents = value;
				RaisePropertyChanged(nameof(LoggingEnabledForServerEvents));
			}
		}

		public bool LoggingEnabledForUncategorized
		{
			get { return Settings.Settings.LoggingEnabledForUncategorized; }
			set
			{
				if (value.Equals(Settings.Settings.LoggingEnabledForUncategorized))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForUncategorized = value;
				RaisePropertyChanged(nameof(LoggingEnabledForUncategorized));
			}
		}

		public bool LoggingEnabledForSoftphone
		{
			get { return Settings.Settings.LoggingEnabledForSoftphone; }
			set
			{
				if (Settings.Settings.LoggingEnabledForSoftphone.Equals(value))
				{
					return;
				}

				Settings.Settings.LoggingEnabledForSoftphone = value;
				RaisePropertyChanged(nameof(LoggingEnabledForSoftphone));
			}
		}

		public bool LoggingForSoftphoneVisible
		{
			get { return VersionInformation.Instance.UseSoftphone(); }
		}

		/// <summary>
		/// True only when all six user-selectable types are on; CallAnnouncement and Softphone are
		/// not part of this check.
		/// </summary>
		public bool PushNotificationsMessageTypeAllEnabled
		{
			get
			{
				return Settings.Settings.PushNotificationsMessageTypeCallEnabled
					&& Settings.Settings.PushNotificationsMessageTypeFaxEnabled
					&& Settings.Settings.PushNotificationsMessageTypeIMEnabled
					&& Settings.Settings.PushNotificationsMessageTypeMeetingEnabled
					&& Settings.Settings.PushNotificationsMessageTypeReminderEnabled
					&& Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled;
			}
			// Writes all six flags and then sends a single SetMessageTypes round instead of six.
			// Only its own change notification is raised here, not one for each type.
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeCallEnabled)
					&& value.Equals(Settings.Settings.PushNotificationsMessageTypeFaxEnabled)
					&& value.Equals(Settings.Settings.PushNotificationsMessageTypeIMEnabled)
					&& value.Equals(Settings.Settings.PushNotificationsMessageTypeMeetingEnabled)
					&& value.Equals(Settings.Settings.PushNotificationsMessageTypeReminderEnabled)
					&& value.Equals(Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeCallEnabled = value;
				Settings.Settings.PushNotificationsMessageTypeFaxEnabled = value;
				Settings.Settings.PushNotificationsMessageTypeIMEnabled = value;
				Settings.Settings.PushNotificationsMessageTypeMeetingEnabled = value;
				Settings.Settings.PushNotificationsMessageTypeReminderEnabled = value;
				Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled = value;

				RaisePropertyChanged(nameof(PushNotificationsMessageTypeAllEnabled));
				SetMessageTypes();
			}
		}

		/// <summary>
		/// The flag is stored before SetMessageTypes runs, because GetMessageTypes reads the stored
		/// flags to build the mask. The same order holds for every type setter below.
		/// </summary>
		public bool PushNotificationsMessageTypeCallEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeCallEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeCallEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeCallEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeCallEnabled));
				SetMessageTypes();
			}
		}

		public bool PushNotificationsMessageTypeFaxEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeFaxEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeFaxEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeFaxEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeFaxEnabled));
				SetMessageTypes();
			}
		}

		public bool PushNotificationsMessageTypeIMEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeIMEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeIMEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeIMEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeIMEnabled));
				SetMessageTypes();
			}
		}

		public bool PushNotificationsMessageTypeMeetingEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeMeetingEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeMeetingEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeMeetingEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeMeetingEnabled));
				SetMessageTypes();
			}
		}

		public bool PushNotificationsMessageTypeReminderEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeReminderEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeReminderEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeReminderEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeReminderEnabled));
				SetMessageTypes();
			}
		}

		public bool PushNotificationsMessageTypeVoicemailEnabled
		{
			get { return Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled; }
			set
			{
				if (value.Equals(Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled))
				{
					return;
				}

				Settings.Settings.PushNotificationsMessageTypeVoicemailEnabled = value;
				RaisePropertyChanged(nameof(PushNotificationsMessageTypeVoicemailEnabled));
				SetMessageTypes();
			}
		}

		public bool SearchContacts
		{
			get { return Settings.Settings.SearchContacts; }
			set
			{
				if (value.Equals(Settings.Settings.SearchContacts))
				{
					return;
				}

				Settings.Settings.SearchContacts = value;
				RaisePropertyChanged(nameof(SearchContacts));
				// The new value is passed to the web view's update function as JSON, e.g.
				// {"searchContacts":true}.
				NavigationManager.Instance.EvaluateJavascript("$.app.settings.update", new[] { JsonConvert.SerializeObject(new { searchContacts = value }) });
			}
		}

		/// <summary>
		/// DialDirect: can be switched from the settings screen, end-users get to see this when the hide/show call options toggle is available for specific users in processes
		/// </summary>
		/// <returns>when "true" the user gets to see the new UI toggle to hide/display call options</returns>
		public bool IsEnabledDirectCall
		{
			get { return Settings.Settings.ShouldDisplaySoftphoneCallOptions; }
			set
			{
				if (value.Equals(Settings.Settings.ShouldDisplaySoftphoneCallOptions))
					return;

				Settings.Settings.ShouldDisplaySoftphoneCallOptions = value;
			}
		}

		public bool IsVisibleDirectCall
		{
			get { return VersionInformation.Instance.UseSoftphone(); }
		}

		public bool IsEnabledParallelRinging
		{
			get { return _isEnabledParallelRinging; }
			set
			{
				// The task from SetParallelRinging is not awaited, so this setter returns before
				// the server call finishes.
				Set(ref _isEnabledParallelRinging, value, nameof(IsEnabledParallelRinging));

				SetParallelRinging(value);
			}
		}

		public bool IsVisibleParallelRinging
		{
			get { return _isVisibleParallelRinging; }
			set { Set(ref _isVisibleParallelRinging, value, nameof(IsVisibleParallelRinging)); }
		}
		#endregion // Properties

		#region MessageTypes

		/// <summary>
		/// Starts one update round; the gate makes it a no-op while an earlier round is pending, so
		/// changes made during that time are stored but not sent.
		/// </summary>
		private void SetMessageTypes()
		{
			if (!IsEnabledPushNotifications)
			{
				return;
			}

			// Closes the gate before any request is made, so re-entrant calls from the rollback in
			// SetMessageTypesFailed return at the guard above.
			IsEnabledPushNotifications = false;

			if (Device.RuntimePlatform.Equals(Device.iOS))
			{
				messageTypesSetCompleted = false;
				messageTypesBackgroundSetCompleted = false;
			}
			else
			{
				// Outside iOS the background flag starts out done, so only the foreground request
				// gates reopening.
				messageTypesSetCompleted = false;
				messageTypesBackgroundSetCompleted = true;
			}

			PNMessageTypes messageTypes = GetMessageTypes();
			PNMessageTypes messageTypesBackground = GetMessageTypesBackground();
			PNPlatforms platform = GetPlatform();

			try
			{
				// Without a subscription id there is nothing to update remotely, and the local
				// change counts as an immediate success.
				if (string.IsNullOrEmpty(Settings.Settings.PushNotificationsSubscriptionId))
				{
					messageTypesSetCompleted = true;
					SetMessageTypesSucceeded(messageTypes);
				}
				else
				{
					// Each callback marks its own request done before reporting, so
					// SetMessageTypesSucceeded and SetMessageTypesFailed see the current
					// completion state.
					PushNotificationsManager.Instance.SetMessageTypes(platform,
						Settings.Settings.PushNotificationsSubscriptionId,
						messageTypes,
						() =>
						{
							messageTypesSetCompleted = true;
							SetMessageTypesSucceeded(messageTypes);
						},
						exception =>
						{
							messageTypesSetCompleted = true;
							SetMessageTypesFailed(exception);
						});
				}

				// Background success also records the foreground mask, so activeMessageTypes only
				// ever holds a foreground mask.
				if (string.IsNullOrEmpty(Settings.Settings.PushNotificationsBackgroundSubscriptionId))
				{
					messageTypesBackgroundSetCompleted = true;
					SetMessageTypesSucceeded(messageTypes);
				}
				else
				{
					PushNotificationsManager.Instance.SetMessageTypes(platform,
						Settings.Settings.PushNotificationsBackgroundSubscriptionId,
						messageTypesBackground,
						() =>
						{
							messageTypesBackgroundSetCompleted = true;
							SetMessageTypesSucceeded(messageTypes);
						},
						exception =>
						{
							messageTypesBackgroundSetCompleted = true;
							SetMessageTypesFailed(exception);
						});
				}
			}
			catch (Exception exception)
			{
				// A synchronous throw from either call ends the whole round: both flags are marked
				// done and the toggles are rolled back.
				messageTypesSetCompleted = true;
				messageTypesBackgroundSetCompleted = true;
				SetMessageTypesFailed(exception);
			}
		}

		/// <summary>
		/// Logs the failure, restores every toggle from activeMessageTypes, and reopens the gate
		/// only if both requests of the round are done. The gate is still closed while the toggles
		/// are restored, so those assignments do not start a new round.
		/// </summary>
		private void SetMessageTypesFailed(Exception exception)
		{
			((ILog)LogPushNotifications.Instance).Write(() => nameof(ViewModelSettings) + "." + nameof(SetMessageTypesFailed) +
				": " + Texts.FailedToChangeRemoteNotifications, exception);

			// Order matters: when the rollback mask lacks any of the six types this assigns false,
			// which clears all six flags, and the lines below then set back only the bits in the
			// mask. Example: with active Call | Fax and IM newly on, all six are cleared, then
			// Call and Fax return to true.
			PushNotificationsMessageTypeAllEnabled = (activeMessageTypes & (PNMessageTypes.Call | PNMessageTypes.Fax | PNMessageTypes.IM | PNMessageTypes.Meeting | PNMessageTypes.Reminder | PNMessageTypes.Voicemail)) == (PNMessageTypes.Call | PNMessageTypes.Fax | PNMessageTypes.IM | PNMessageTypes.Meeting | PNMessageTypes.Reminder | PNMessageTypes.Voicemail);
			PushNotificationsMessageTypeCallEnabled = (activeMessageTypes & PNMessageTypes.Call) == PNMessageTypes.Call;
			PushNotificationsMessageTypeFaxEnabled = (activeMessageTypes & PNMessageTypes.Fax) == PNMessageTypes.Fax;
			PushNotificationsMessageTypeIMEnabled = (activeMessageTypes & PNMessageTypes.IM) == PNMessageTypes.IM;
			PushNotificationsMessageTypeMeetingEnabled = (activeMessageTypes & PNMessageTypes.Meeting) == PNMessageTypes.Meeting;
			PushNotificationsMessageTypeReminderEnabled = (activeMessageTypes & PNMessageTypes.Reminder) == PNMessageTypes.Reminder;
			PushNotificationsMessageTypeVoicemailEnabled = (activeMessageTypes & PNMessageTypes.Voicemail) == PNMessageTypes.Voicemail;

			// On iOS, one failed request with the other still pending leaves the gate closed until
			// the second callback arrives.
			IsEnabledPushNotifications = messageTypesSetCompleted && messageTypesBackgroundSetCompleted;
		}

		/// <summary>
		/// Records the mask as in effect; on iOS it is called once per request, and only the second
		/// call can reopen the gate.
		/// </summary>
		private void SetMessageTypesSucceeded(PNMessageTypes messageTypes)
		{
			activeMessageTypes = messageTypes;

			IsEnabledPushNotifications = messageTypesSetCompleted && messageTypesBackgroundSetCompleted;
		}

		#endregion // MessageTypes
	}
}
