/*
 * Adapts the shared call service to Android. It creates Android call objects and turns requests to
 * show a call view into activity launches or commands to the foreground CallActivityService. It
 * also reacts to call lifecycle events from the base engine. Call state changes drive a lock
 * manager through idle, ringing and active states. When the last active or early call goes away,
 * the service is stopped, notifications are removed and the DTMF tone generator is released.
 * Incoming VoIP pushes are serialized by a lock and may be dropped while another call is in
 * progress. The service intent and the avatar loader are kept in fields so later updates and the
 * close command reuse them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.Android.Classes.PushNotifications;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Environment.Android;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.Services;
using SoldeTor.Utility.Server.Models;
using static System.Math;
using AudioOutput = SoldeTor.Environment.AudioOutput;
using String = System.String;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class CallServiceDroid : CallServiceNative
    {
        /// <summary>
        /// Intent last used to start CallActivityService. StopCallActivityService reuses it to send
        /// the close action, so it stays set until the service is closed.
        /// </summary>
        private Intent _intent;
        private readonly LockManager _lockManager;
        /// <summary>
        /// Notification type last passed to ShowNotification. It is reset to 0 when the service is
        /// stopped, and UpdateNotification only logs it.
        /// </summary>
        private int _currentNotificationType;
        private AvatarLoader _avatarLoader;
        /// <summary>
        /// Serializes OnIncomingVoipPush so two pushes cannot run the duplicate check and call
        /// creation at the same time.
        /// </summary>
        private readonly object _pushLock = new object();
        /// <summary>
        /// Generator for the current DTMF digits. It is replaced on every tone change and released
        /// when all calls end.
        /// </summary>
        private global::Android.Media.ToneGenerator _dtmfToneGenerator;

        /// <summary>
        /// Application context, used for intents, service starts and permission checks because no
        /// activity is held here.
        /// </summary>
        private Context Context => global::Android.App.Application.Context;

        /// <summary>
        /// API level 29 is Android 10; lower versions report the softphone as unsupported.
        /// </summary>
        public override bool IsSoftphoneSupported => (int)global::Android.OS.Build.VERSION.SdkInt >= 29;

        public CallServiceDroid()
            : base(new CallCollectionDroid(), new NativeDependencyContainerAndroid(new DependencyContainer()))
        {
            // Errors are only logged, so the object is still built; _lockManager may then stay
            // null, which is why every use of it goes through the null-conditional operator.
            try
            {
                FM.Log.Info("CallServiceDroid");
                CallNotificationManager.Instance.InitCallNotificationChannels();
                _lockManager = new LockManager(Application.Context, LogSoftphone.Instance);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }
        }

        /// <summary>
        /// Every call the base engine creates here is an Android call bound to this service and its
        /// native dependencies.
        /// </summary>
        protected override ICall GetCallObject(Guid id, bool incoming, string number, string partner, CallCapability capabilities)
        {
            return new CallNativeDroid(this, NativeDependencies, id, incoming, number, partner, capabilities);
        }

        /// <summary>
        /// Open softphone view as active app.
        /// </summary>
        /// <param name="showViewType">Set the started view:<para />
        /// Ignore = 0<para />
        /// StartIncomingCall=1<para />
        /// StartOutgoingCall=2<para />
        /// ShowCallView=3<para />
        /// ShowConsultationView=4<para />
        /// ShowRedirectView=5<para />
        /// AcceptedCall=6<para />
        /// ShowInfoView=7<para />
        /// </param>
        /// <param name="animated">Show after animation</param>
        public override void ShowSoftPhoneView(ShowViewType showViewType, bool animated = true)
        {
            try
            {
                LogSoftphone.Instance.Info2($"Reason:{showViewType}");

                // Without any call there is nothing to display, so every view type returns here.
                if (!HasCalls)
                {
                    LogSoftphone.Instance.Info2("Active Call is null.");
                    return;
                }

                switch (showViewType)
                {

                    // Consultation and redirect views launch an activity only when the app is
                    // closed; otherwise the running UI switches view without animation.
                    case ShowViewType.ShowConsultationView:
                    case ShowViewType.ShowRedirectView:
                        LogSoftphone.Instance.Info2("");

                        if (CallNotificationManager.Instance.AppIsClosed())
                        {
                            OpenMainActivity(showViewType);

                        }
                        else
                        {
                            base.ShowSoftPhoneView(showViewType, false);
                        }

                        break;

                    // An incoming call is shown only through the foreground service with
                    // START_INCOMING_CALL; no activity is started from here.
                    case ShowViewType.StartIncomingCall:
                        StartCallActivityService(MapShowViewTypeToAction(showViewType));

                        break;
                    // Outgoing calls start the service with the accepted-call action,
                    // ACTION_ACTIVE_CALL, and then let the base show the view.
                    case ShowViewType.StartOutgoingCall:
                        StartCallActivityService(MapShowViewTypeToAction(ShowViewType.AcceptedCall));
                        base.ShowSoftPhoneView(showViewType, animated);

                        break;
                    // The call activity is brought forward first. The base view is updated only
                    // when the app is running, and the service gets the active-call action in both
                    // cases.
                    case ShowViewType.AcceptedCall:
                        BringApplicationToFront(showViewType);

                        if (!CallNotificationManager.Instance.AppIsClosed())
                        {
                            base.ShowSoftPhoneView(showViewType, animated);

                        }

                        StartCallActivityService(MapShowViewTypeToAction(ShowViewType.AcceptedCall));

                        break;

                    // The info view is only shown inside an app that is already running.
                    case ShowViewType.ShowInfoView:
                        if (!CallNotificationManager.Instance.AppIsClosed())
                        {
                            base.ShowSoftPhoneView(showViewType, false);
                        }

                        break;
                    case ShowViewType.ShowCallView:
                        BringApplicationToFront(showViewType);
                        if (!CallNotificationManager.Instance.AppIsClosed())
                        {
                            base.ShowSoftPhoneView(showViewType, false);
                        }

                        break;
                    case ShowViewType.Ignore:

                        break;
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }
        }

        private void BringApplicationToFront(ShowViewType showViewType)
        {
            try
            {
                LogSoftphone.Instance.Info2("====Bringing Application to foreground====");
                CallNotificationManager.Instance.BringApplicationToFront();

                // Ignore is passed, so the activity type does not depend on the requested view,
                // and the intent carries no action.
                Type callType = CallNotificationManager.Instance.GetCallActivity(ShowViewType.Ignore);
                LogSoftphone.Instance.Info2($"CallActivityType:{callType}");
                using (Intent intent = new Intent(Context, callType))
                {
                    // NewTask is required when starting an activity from the application context.
                    // ReorderToFront and SingleTop bring an existing instance forward instead of
                    // stacking a new one.
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront | ActivityFlags.BroughtToFront | ActivityFlags.SingleTop);
                    Context.StartActivity(intent);
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }
        }

        private void OpenMainActivity(ShowViewType showViewType)
        {
            LogSoftphone.Instance.Info2("Start Main Activity");
            var callType = CallNotificationManager.Instance.GetCallActivity(showViewType);
            var intent = new Intent(Context, callType);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront | ActivityFlags.BroughtToFront | ActivityFlags.SingleTop);
            // The mapped action string is sent both as the "Action" extra and as the intent
            // action, so the receiving activity can read either.
            intent.PutExtra("Action", MapShowViewTypeToAction(showViewType));
            intent.SetAction(MapShowViewTypeToAction(showViewType));
            Context.StartActivity(intent);

        }

        /// <summary>
        /// Each new incoming call goes through ShowSoftPhoneView, which starts the foreground
        /// service when a call exists.
        /// </summary>
        protected override void OnNewIncomingCall(Guid callId, string partnerNumber, string partnerName)
        {
            Dependencies.LogSoftphone.Info2("");
            ShowSoftPhoneView(ShowViewType.StartIncomingCall);
        }

        public override Task<bool> ExpectMicrophonePermissionAsync(bool requestFromUi = false, string requestCode = "")
        {
            // When recording is not permitted, the request did not come from the UI and the app is
            // in the background, the permission request is deferred and false is returned. In
            // every other case the base decides.
            if (ContextCompat.CheckSelfPermission(Context, global::Android.Manifest.Permission.RecordAudio) != Permission.Granted &&
                !requestFromUi && IsApplicationInTheBackground())
            {
                Dependencies.LogSoftphone.Info2("Wait for show view and request micro permission");
                PrepareWaitingForMicroPermission();
                return Task.FromResult(false);
            }

            return base.ExpectMicrophonePermissionAsync(requestFromUi, requestCode);
        }

        public override void PrepareWaitingForActivateAudioSession()
        {
            // Audio session activation is queued as an event for the main thread instead of
            // running on the caller's thread.
            AddEventToQueue(EventNames.ActivateAudioSessionInMainThread);
        }

        protected override async Task LogConnectedDevices()
        {
            try
            {
                var bluetoothActive = Audio.Instance.AudioOutput == AudioOutput.Bluetooth;
                Dependencies.LogSoftphone.Info2($"BluetoothActive: {bluetoothActive}");
                if (bluetoothActive)
                {
                    Dependencies.LogSoftphone.Info2("BluetoothDevice: " + Audio.Instance.BluetoothProductName);
                }

                // The server query can fail; the catch keeps a logging failure from reaching the
                // caller.
                var parallelRingingEnabled = await Dependencies.ServerCommunication.ApiClient.GetParallelRingingAsync();
                Dependencies.LogSoftphone.Info2($"ParallelRingingEnabled: {parallelRingingEnabled}");
            }
            catch (Exception e)
            {
                Dependencies.LogSoftphone.Error2(e, "Failed to log connected devices");
            }
        }

        /// <summary>
        /// Maps a view type to the action string sent to activities and the service; for example,
        /// AcceptedCall gives "ACTION_ACTIVE_CALL". Ignore and any unlisted value give an empty
        /// string.
        /// </summary>
        public static string MapShowViewTypeToAction(ShowViewType showViewType)
        {
            return showViewType switch
            {
                ShowViewType.StartIncomingCall => "START_INCOMING_CALL",
                ShowViewType.StartOutgoingCall => "START_OUTGOING_CALL",
                ShowViewType.ShowCallView => "ACTION_SHOW_CALL_VIEW",
                ShowViewType.ShowConsultationView => "ACTION_SHOW_CONSULTATION_VIEW",
                ShowViewType.ShowRedirectView => "ACTION_SHOW_REDIRECT_VIEW",
                ShowViewType.AcceptedCall => "ACTION_ACTIVE_CALL",
                ShowViewType.ShowInfoView => "ACTION_SHOW_INFO",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Parses an action string back to a view type. Any other string, null included, gives
        /// Ignore, and the accepted-call entry here is "ACTION_ACCEPT_CALL".
        /// </summary>
        public static ShowViewType MapShowViewTypeToAction(string action)
        {
            return action switch
            {
                "START_INCOMING_CALL" => ShowViewType.StartIncomingCall,
                "START_OUTGOING_CALL" => ShowViewType.StartOutgoingCall,
                "ACTION_SHOW_CALL_VIEW" => ShowViewType.ShowCallView,
                "ACTION_SHOW_CONSULTATION_VIEW" => ShowViewType.ShowConsultationView,
                "ACTION_SHOW_REDIRECT_VIEW" => ShowViewType.ShowRedirectView,
                "ACTION_ACCEPT_CALL" => ShowViewType.AcceptedCall,
                "ACTION_SHOW_INFO" => ShowViewType.ShowInfoView,
                _ => ShowViewType.Ignore,
            };
        }

        protected override LocalMedia CreateLocalMedia()
        {
            // The echo canceller context is created only when the flag is set; otherwise
            // AecContext keeps its current value and is passed to LocalMedia as it is.
            if (SoftphoneHelper.Instance.UseIcelinkAcousticEchoCanceler)
            {
                AecContext = new AecContextDroid();
            }

            LocalMedia localMedia = new LocalMedia(false, true, AecContext);
            this.AttachConnectionDebugEvents(localMedia);
            return localMedia;
        }

        /// <summary>
        /// Base media is destroyed before the echo canceller. Clearing AecContext afterwards makes
        /// a repeated call skip Destroy.
        /// </summary>
        protected override async Task DestroyLocalMediaAsync()
        {
            await base.DestroyLocalMediaAsync();
            if (AecContext != null)
            {
                AecContext.Destroy();
                AecContext = null;
            }
        }

        public override void OnStateChanged()
        {
            try
            {
                // When no active or early call remains, the service, overlay and tone generator
                // are cleaned up before the lock state is refreshed.
                if (!HasActiveCall() && !HasEarlyCall())
                {
                    AllCallsEnded();
                }

                UpdateLockState();
            }
            catch (Exception e)
            {
                Dependencies.LogSoftphone.Error2(e);
            }
            finally
            {
                // The base is notified in finally, so its state handling runs even if the cleanup
                // above throws.
                base.OnStateChanged();
            }
        }

        /// <summary>
        /// Checks run in priority order. No active or early call gives Idle, any call ready for
        /// accepting gives Ringing, and otherwise a processing or accepted call gives Active. If
        /// none match, the lock manager keeps its previous state.
        /// </summary>
        private void UpdateLockState()
        {
            if (!HasActiveCall() && !HasEarlyCall())
            {
                _lockManager?.UpdatePhoneState(PhoneState.Idle);
            }
            else if (IsAnyReadyForAccepting())
            {
                _lockManager?.UpdatePhoneState(PhoneState.Ringing);
            }
            else if (IsAllInActiveCallProcessingState())
            {
                _lockManager?.UpdatePhoneState(PhoneState.Active);
            }
        }

        /// <summary>
        /// True when at least one call is in active call processing, Accepted or UserProgression;
        /// the other calls are not checked.
        /// </summary>
        private bool IsAllInActiveCallProcessingState()
        {
            return Calls.Any(x => x.IsInActiveCallProcessingState() || x.State == MonoState.Accepted ||
                                  x.State == MonoState.UserProgression);
        }

        private bool IsAnyReadyForAccepting()
        {
            return Calls.Any(x => x.IsReadyForAccepting());
        }

        /// <summary>
        /// Accept the incoming call.
        /// </summary>
        public override void AcceptSingleCall()
        {
            // The foreground service is switched to the accepted-call action before the base
            // engine accepts the call.
            StartCallActivityService(MapShowViewTypeToAction(ShowViewType.AcceptedCall));
            base.AcceptSingleCall();
        }

        protected override Task OnCallPartnerInfosChangedAsync(Guid callId, string partnerNumber, string partnerName)
        {
            try
            {
                // Only the first three characters of the partner name are logged, so "Example"
                // becomes "Exa"; a null name stays null.
                var partner = partnerName?.Substring(0, Min(3, partnerName.Length));
                LogSoftphone.Instance.Info2($"Call='{callId}', Partner='{partner}'");
                // SelectedCall is read before the guards, so a missing selected call throws here
                // and ends in the catch below.
                var selCallId = SelectedCall.Id;
                // The notification is refreshed only for a non-empty id equal to the selected
                // call, while a call is active and the device is unlocked. Each rejection is
                // logged with its reason.
                if (callId == Guid.Empty)
                {
                    LogSoftphone.Instance.Info2("The Notification was not displayed for: CallId is empty");
                    return Task.CompletedTask;
                }

                if (!HasActiveCall())
                {
                    LogSoftphone.Instance.Info2($"The Notification was not displayed for: HasActiveCall={HasActiveCall()}");
                    return Task.CompletedTask;
                }

                if (!callId.Equals(selCallId))
                {
                    LogSoftphone.Instance.Info2($"The Notification was not displayed for: Is for a different call (SelectedCall.Id='{selCallId}').");
                    return Task.CompletedTask;
                }

                if (LockManager.PhoneIsLocked(Context))
                {
                    LogSoftphone.Instance.Info2("The Notification was not displayed for: Device is locked.");
                    return Task.CompletedTask;
                }

                UpdateNotification();
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }

            return Task.CompletedTask;
        }

        public override void OnIncomingVoipPush(CallSignallingPushDto push)
        {
            lock (_pushLock)
            {
                // A push for an unknown call is dropped while the single existing call is
                // accepted, alerting, in user progression, locally accepting, sending its answer
                // or connecting. A null from TryGetSingleCall matches none of these, so such a
                // push proceeds.
                if (FindCall(push.CallId) == null && HasActiveCall())
                {
                    var existingCall = TryGetSingleCall();
                    if (existingCall is { State: MonoState.Accepted }
                        || existingCall is { State: MonoState.Alerting }
                        || existingCall is { State: MonoState.UserProgression }
                        || existingCall is { State: MonoState.InitialAndLocalAccept }
                        || existingCall is { State: MonoState.InitialSendAnswer } || existingCall is { State: MonoState.ConnectingBla })
                    {
                        Dependencies.LogSoftphone.Info2($"Ignorien zweite Anruf wenn gibt aktiver Anruf. Neue:{push.CallerNumber}#{push.CallPartnerDisplayName}#{push.CallId}. Aktive:{existingCall?.Partner?.Number}#{existingCall?.Partner?.DisplayName}#{existingCall?.Id}");
                        return;
                    }
                }

                Dependencies.LogSoftphone.Info2($"OnIncomingVoipPush->{push.CallId} {push.CallPartnerDisplayName}");


                try
                {
                    // When CheckDuplicateCall reports true, the push ends here without creating a
                    // call.
                    if (CheckDuplicateCall(push.CallId))
                    {
                        return;
                    }

                    // The call object is created before the base handles the push.
                    CreateSingleActiveCall(push.CallId, true, push.CallerNumber, push.CallPartnerDisplayName, CallCapability.All);
                    base.OnIncomingVoipPush(push);
                }
                catch (Exception e)
                {
                    Dependencies.LogSoftphone.Error2(e);
                }
            }
        }

        /// <summary>
        /// Does nothing without an active call. The intent is kept in _intent so
        /// StopCallActivityService can later send ACTION_CLOSE to the same service;
        /// StartForegroundService lets the service start while the app is in the background.
        /// </summary>
        public void StartCallActivityService(String action)
        {
            if (!HasActiveCall())
            {
                LogSoftphone.Instance.Info2("CanNotificationBeOpen is false");
                return;
            }

            LogSoftphone.Instance.Info2("Show SoftPhone Call View in Android.");
            _intent = new Intent(Context, typeof(CallActivityService));
            _intent.SetAction(action);
            Context.StartForegroundService(_intent);
        }

        private void UpdateNotification()
        {
            // UPDATE_CALL_INFO asks the running service to refresh its call data; the current type
            // is only logged.
            LogSoftphone.Instance.Info2($"CurrentNotificationType:{_currentNotificationType}");
            StartCallActivityService("UPDATE_CALL_INFO");
        }

        /// <summary>
        /// Records the type and builds the notification from the partner name, call direction and
        /// avatar of the selected call. It posts the notification under a fixed id only when one
        /// was built.
        /// </summary>
        private void ShowNotification(int notificationType)
        {
            if (!HasActiveCall())
            {
                LogSoftphone.Instance.Info2("CanNotificationBeOpen is false");
                return;
            }

            _currentNotificationType = notificationType;
            LogSoftphone.Instance.Info2($"Current Notification Type:{notificationType}, CallPartnerName='{this.CallPartnerName}', ContactId='{SelectedCall?.Partner?.ContactId}'");
            global::Android.App.Notification notification = CallNotificationManager.Instance.GetCallNotification(this.CallPartnerName, notificationType, SelectedCall.IsInbound, GetAvatarBitmap(SelectedCall?.Partner?.ContactId));
            if (notification != null)
            {
                CallNotificationManager.Instance.Notify(Application.Context, 42348, notification);
            }
        }

        /// <summary>
        /// With a kept intent, the close action is delivered through StartService so the running
        /// service handles it. Otherwise a new intent is built and the service is stopped directly.
        /// Both paths first remove all notifications and end with _intent cleared.
        /// </summary>
        private void StopCallActivityService()
        {
            LogSoftphone.Instance.Info2("Close SoftPhone Call Notification.");
            _currentNotificationType = 0;
            CallNotificationManager.Instance.RemoveAllNotifications();
            if (_intent != null)
            {
                _intent.SetAction("ACTION_CLOSE");
                Context.StartService(_intent);
                _intent = null;
            }
            else
            {
                _intent = new Intent(Context, typeof(CallActivityService));
                _intent.SetAction("ACTION_CLOSE");
                Context.StopService(_intent);
                _intent = null;
            }
        }

        public override void OnReceivedPingEvent(Guid eventGuid)
        {
            // Ping events are passed on only while the app is in the foreground.
            if (!IsApplicationInTheBackground())
            {
                base.OnReceivedPingEvent(eventGuid);
            }
        }

        /// <summary>
        /// A closed app counts as background, so callers treat both the same.
        /// </summary>
        private static bool IsApplicationInTheBackground()
        {
            return CallNotificationManager.Instance.IsApplicationInTheBackground() || CallNotificationManager.Instance.AppIsClosed();
        }

        public override void OnCallStarted(Guid callId)
        {
            LogSoftphone.Instance.Info2("");
            // In the background the overlay is opened. The service then gets the active-call
            // action before the base records the start.
            if (IsApplicationInTheBackground())
            {
                OpenOverlayCallView();
            }

            StartCallActivityService(MapShowViewTypeToAction(ShowViewType.AcceptedCall));
            base.OnCallStarted(callId);
        }

        public override void OnCallEnded(Guid callId)
        {
            // Cleanup runs only when no active call remains, and before the base processes the
            // ending.
            if (!HasActiveCall())
            {
                AllCallsEnded();
            }

            base.OnCallEnded(callId);
        }

        private void AllCallsEnded()
        {
            StopCallActivityService();
            CloseOverlayCallView();
            UpdateLockState();
            _dtmfToneGenerator?.Release();
            _dtmfToneGenerator = null;
        }

        public override void OnRemovingCall(Guid id)
        {
            // The base removes the call first, so Calls is empty here only after the last call is
            // gone. Only then is the network reset and the lock state set to Idle.
            base.OnRemovingCall(id);
            if (Calls.Any())
            {
                return;
            }

            global::SoldeTor.Environment.Core.Environment.NetworkManager.Instance.ResetNetworkToDefault();
            _lockManager?.UpdatePhoneState(PhoneState.Idle);
        }

        public override void OnCallConnectionStateChanged(Call call)
        {
            // A failed ICE connection during an active call triggers a switch to another network
            // before the base handles the change.
            if (call is { IceConnectionState: IceConnectionState.Failed } && HasActiveCall())
            {
                LogSoftphone.Instance.Info2("Change network to get internet capability");
                global::SoldeTor.Environment.Core.Environment.NetworkManager.Instance.TryToChangeToOtherNetwork();
            }

            base.OnCallConnectionStateChanged(call);
        }

        public override void OnAppearSoftPhoneView()
        {
            // The overlay closes when the call view appears and opens when the view is hidden.
            CloseOverlayCallView();
            base.OnAppearSoftPhoneView();
        }

        public override void OnHideSoftPhoneView()
        {
            OpenOverlayCallView();
        }

        private void CloseOverlayCallView()
        {
        }

        private void OpenOverlayCallView()
        {
        }

        public override void OnDtmfToneChange(string newTone)
        {
            try
            {
                base.OnDtmfToneChange(newTone);
                LogSoftphone.Instance.Info2("Play New Dtmf tones: " + newTone);
                // The previous generator is released before a new one is created, so only one
                // holds native audio resources. Each character of newTone is converted with ToTone
                // and started in order.
                const Stream dtmfStream = Stream.Dtmf;
                const int toneDuration = 100;
                _dtmfToneGenerator?.Release();
                var toneGenerator = new global::Android.Media.ToneGenerator(dtmfStream, toneDuration);
                _dtmfToneGenerator = toneGenerator;
                toneGenerator.StopTone();

                foreach (var toneChar in newTone)
                {
                    toneGenerator.StartTone(toneChar.ToTone(), toneDuration);
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error2(e);
            }
        }

        protected override void OnCallPartnerChanged(Guid callId)
        {
            // Only a partner change of the selected call prefetches its avatar.
            if (callId == SelectedCall.Id)
            {
                PrepareAvatarBitmap(SelectedCall.Partner.ContactId);
            }

            base.OnCallPartnerChanged(callId);
        }

        public Bitmap GetAvatarBitmap(string contactId)
        {
            // Returns the bitmap the loader holds now, or null when no loader exists.
            // AvatarBitmapAvailable later triggers a notification update.
            PrepareAvatarBitmap(contactId);
            return _avatarLoader?.GetAvatarBitmap();
        }

        private void PrepareAvatarBitmap(string contactId)
        {
            // The loader is created once, and only after an AvatarProvider instance exists; until
            // then requests are skipped and tried again on the next call. Its event handler
            // reposts the call info through UpdateNotification.
            if (_avatarLoader == null)
            {
                if (AvatarProvider.Instance is { } provider)
                {
                    _avatarLoader = new AvatarLoader(provider, Dependencies.LogSoftphone);
                    _avatarLoader.AvatarBitmapAvailable += (_, _) => UpdateNotification();
                }
            }

            _avatarLoader?.Request(contactId);
        }

        private string GetDebuggerDisplay()
        {
            return ToString();
        }

        public override void PrepareToEndCall(Guid id)
        {
            // All is true when every remaining call has this id, and also when the list is empty,
            // so notifications are removed early only when no other call remains.
            if (Calls.All(x => x.Id == id))
            {
                CallNotificationManager.Instance.RemoveAllNotifications();
            }

            base.PrepareToEndCall(id);
        }
    }
}
