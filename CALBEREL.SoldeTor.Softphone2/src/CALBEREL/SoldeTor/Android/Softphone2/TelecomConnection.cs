/*
 * Connects one softphone call to an Android self-managed Telecom connection and keeps both sides
 * in step. Changes to the call's state and partner arrive through its PropertyChanged event and
 * are turned into the matching Connection state calls. Telecom callbacks such as answer, reject,
 * hold, unhold, disconnect and abort go the other way, into the call or the call service. Audio
 * route reports from Telecom become a list of devices plus the active one, and the instance
 * registers itself with the switch manager so that a user's choice comes back through
 * SetAudioRoute. DoDestroy ends the link, and two static fields are shared by every instance: the
 * last audio state and the task that unhold waits on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Android.Bluetooth;
using Android.OS;
using Android.Telecom;

using CALBEREL.SoldeTor.Environment.Android;
using CALBEREL.SoldeTor.Logging;

using SoldeTor.Environment;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;

using AndroidApp = Android.App.Application;
using Core = CALBEREL.SoldeTor.Environment.Core;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class TelecomConnection : Connection, IAudioDeviceSwitcher
    {
        /// <summary>
        /// Shared by all connections. It starts completed, so OnUnhold acts at once, until an
        /// OnDisconnect default branch swaps in a pending task that only DoDestroy of that
        /// connection completes.
        /// </summary>
        static Task s_WaitDisconnectFinishedTask = Task.CompletedTask;
        /// <summary>
        /// Last audio state reported to any instance. OnStateChanged uses it first and falls back
        /// to this connection's own CallAudioState only while it is still null.
        /// </summary>
        static CallAudioState s_audioState;

        ILogWithLevel Log { get; }
        ICall Call { get; }
        ICallService CallService { get; }
        IAudioDeviceSwitchManager AudioDeviceSwitchManager { get; }

        /// <summary>
        /// Created only in the default branch of OnDisconnect. It stays null on every other path,
        /// so the null-conditional completion in DoDestroy is then skipped.
        /// </summary>
        TaskCompletionSource<bool> _disconnectFinishedTcs;
        /// <summary>
        /// Once set by DoDestroy, property change events are ignored, DoDestroy returns early and
        /// UpdateAudioState no longer re-registers this switcher.
        /// </summary>
        bool _isDestroyed;
        /// <summary>
        /// Snapshot written by UpdateAudioState and exposed through IAudioDeviceSwitcher. It stays
        /// null until the first non-null audio state arrives.
        /// </summary>
        IReadOnlyCollection<IAudioDevice> _availableAudioDevices;
        IAudioDevice _activeAudioDevice;

        public Guid GarveNixCallId => Call.Id;

        /// <summary>
        /// All collaborators except the address are required, and a null one throws
        /// ArgumentNullException before any Telecom state is set.
        /// </summary>
        public TelecomConnection(global::Android.Net.Uri address, ICallService callService, ICall call, IAudioDeviceSwitchManager adsm, ILogWithLevel log)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));

            CallService = callService ?? throw new ArgumentNullException(nameof(callService));
            Call = call ?? throw new ArgumentNullException(nameof(call));
            AudioDeviceSwitchManager = adsm ?? throw new ArgumentNullException(nameof(adsm));

            Log.Info2($"Creating {nameof(TelecomConnection)} for call '{Call.Id}' (State={Call.State})");

            ConnectionProperties |= ConnectionProperties.SelfManaged;
            ConnectionCapabilities |= ConnectionCapability.SupportHold | ConnectionCapability.Hold;
            AudioModeIsVoip = true;

            SetAddress(address, global::Android.Telecom.Presentation.Allowed);
            SetVideoState(VideoProfileState.AudioOnly);

            Call.PropertyChanged += OnCallPropertyChanged;
            // Subscribing first and then syncing means a call that is already incoming or
            // connected is reflected at once, and a later change is not missed.
            SyncCallState();
        }

        #region Call Handling

        /// <summary>
        /// Runs as an event handler, so exceptions are logged and not rethrown into the caller
        /// raising PropertyChanged.
        /// </summary>
        void OnCallPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (_isDestroyed)
                {
                    return;
                }

                switch (e.PropertyName)
                {
                    case nameof(ICall.State):
                        HandleCallStateChanged(Call.State);
                        break;

                    case nameof(ICall.Partner):
                        HandleCallPartnerChanged(Call.Partner);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        void SyncCallState()
        {
            HandleCallStateChanged(Call.State);
            HandleCallPartnerChanged(Call.Partner);
        }

        /// <summary>
        /// Maps each engine state onto Telecom. Ringing and Connected both mark the connection
        /// active, and Incoming marks it ringing. Disconnected, Failed and Busy disconnect it with
        /// the causes Local, Rejected and Busy. Completed destroys it, and states not listed leave
        /// Telecom untouched.
        /// </summary>
        void HandleCallStateChanged(MonoState state)
        {
            switch (state)
            {
                case MonoState.Ringing:
                case MonoState.Connected:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetActive)}.");
                    SetActive();
                    break;

                case MonoState.Disconnected:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetDisconnected)} with {nameof(DisconnectCause)} {(global::Android.Telecom.Causes.Local)}.");
                    SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Local));
                    break;

                case MonoState.Failed:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetDisconnected)} with {nameof(DisconnectCause)} {(global::Android.Telecom.Causes.Rejected)}.");
                    SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Rejected));
                    break;

                case MonoState.Dialing:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetDialing)}.");
                    SetDialing();
                    break;

                case MonoState.Incoming:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetRinging)}.");
                    SetRinging();
                    break;

                case MonoState.Busy:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetDisconnected)} with {nameof(DisconnectCause)} {(global::Android.Telecom.Causes.Busy)}.");
                    SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Busy));
                    break;

                case MonoState.Held:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(SetOnHold)}.");
                    SetOnHold();
                    break;

                case MonoState.Completed:
                    Log.Info2($"Call '{Call.Id}' state is {state}. Invoke {nameof(DoDestroy)}.");
                    DoDestroy();
                    break;
            }
        }

        /// <summary>
        /// A null partner is ignored. The display name is pushed only when it is non-blank and
        /// differs from the number, so a partner whose name is "123" and whose number is "123"
        /// leaves the caller name unset.
        /// </summary>
        void HandleCallPartnerChanged(ICallPartner partner)
        {
            if (partner == null)
            {
                return;
            }

            // Note #1: CallerDisplayName must be set before SetRinging or SetDialing is invoked.
            if (!string.IsNullOrWhiteSpace(partner.DisplayName) && !Equals(partner.DisplayName, partner.Number))
            {
                Log.Info2($"Set Caller Display Name for Call '{Call.Id}' to '{partner.DisplayName}' (Number='{partner.Number}')");
                // Note #2: With CallCapabilities flag PullExternalCall, CallerDisplayName can only be set to empty string.
                // Otherwise an exception is thrown when calling SetCallerDisplayName.
                SetCallerDisplayName(partner.DisplayName, global::Android.Telecom.Presentation.Allowed);
            }
        }

        #endregion

        #region System Callbacks

        public override void OnShowIncomingCallUi()
        {
            Log.Info2();
            base.OnShowIncomingCallUi();
        }

        /// <summary>
        /// The state is stored statically before anything else, so OnStateChanged on any instance
        /// can use it. The device list is refreshed only in the listed call states, and other
        /// states keep the previous snapshot.
        /// </summary>
        public override void OnCallAudioStateChanged(CallAudioState state)
        {
            s_audioState = state;
            Log.Info2($"{nameof(CallAudioState)}={state} for call '{Call.Id}' in state '{Call.State}'");
            base.OnCallAudioStateChanged(state); // Should do nothing

            switch (Call.State)
            {
                case MonoState.MultipleCalls:
                case MonoState.Incoming:
                case MonoState.Ringing:
                case MonoState.Dialing:
                case MonoState.Connected:
                case MonoState.SwapHold:
                    UpdateAudioState(state);
                    break;
            }
        }

        public override void OnStateChanged(CallState callState)
        {
            base.OnStateChanged(callState);

            // The callback's CallState value is cast to ConnectionState so it can be compared with
            // the Telecom connection states below.
            var state = (ConnectionState)callState;
            Log.Info2($"Telecom connection state='{state}' for call '{Call.Id}'");

            // Entering active, dialing or ringing refreshes the device list, which also registers
            // this connection as the switcher with the manager.
            if (state == ConnectionState.Active || 
                state == ConnectionState.Dialing ||
                state == ConnectionState.Ringing)
            {
                // Call is started
                UpdateAudioState(s_audioState ?? CallAudioState);
            }
        }

        /// <summary>
        /// The chosen action depends on the engine call state, and exceptions are logged, not
        /// thrown back to Telecom.
        /// </summary>
        public override void OnDisconnect()
        {
            base.OnDisconnect();
            Log.Info2($"Android telecom subsystem wants to disconnect call '{Call.Id}' (State={Call.State}, Capabilities=[{Call.Capabilities}])");

            try
            {
                switch (Call.State)
                {
                    // This guarded case must stay above the plain Incoming case, otherwise a
                    // failed incoming call would be rejected through the service instead of being
                    // destroyed locally.
                    case MonoState.Incoming when Call.IncomingState == CallIncomingState.Failed:
                    case MonoState.Null:
                    case MonoState.IncomingBusy:
                        Log.Info2($"Calling {nameof(DoDestroy)} for call connection '{Call.Id}', as call is in {Call.State} state with {nameof(Call.IncomingState)}={Call.IncomingState}");
                        DoDestroy();
                        break;

                    case MonoState.Incoming:
                        Log.Info2($"Calling {nameof(CallService.Reject)} for call '{Call.Id}', as call is in {Call.State} state");
                        CallService.Reject(Call.Id);
                        break;

                    // The call is already over on the engine side, so the connection is left for
                    // the state handler or DoDestroy to finish.
                    case MonoState.Completed:
                    case MonoState.Disconnected:
                    case MonoState.Failed:
                        Log.Info2($"Nothing to do for call '{Call.Id}', as call is in already in {Call.State} state");
                        break;

                    default:
                        Log.Info2($"Calling {nameof(CallService.TryToDisconnecting)} for call '{Call.Id}'");
                        // A fresh completion source is published as the shared task, so an
                        // OnUnhold on any connection waits until this connection's DoDestroy marks
                        // the disconnect finished.
                        _disconnectFinishedTcs = new TaskCompletionSource<bool>();
                        s_WaitDisconnectFinishedTask = _disconnectFinishedTcs.Task;
                        CallService.TryToDisconnecting(Call.Id);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        /// <summary>
        /// Unlike OnDisconnect, this also destroys directly in the Failed, Disconnected and
        /// Completed states, and its default branch does not set up the disconnect wait task.
        /// </summary>
        public override void OnAbort()
        {
            base.OnAbort();
            Log.Info2($"Android telecom subsystem wants to abort call '{Call.Id}' (State= {Call.State} , Capabilities=[{Call.Capabilities}])");
            try
            {
                switch (Call.State)
                {
                    case MonoState.Null:
                    case MonoState.IncomingBusy:
                    case MonoState.Failed:
                    case MonoState.Disconnected:
                    case MonoState.Completed:
                        Log.Info2($"Calling {nameof(DoDestroy)} for call connection '{Call.Id}', as call is in {Call.State} state");
                        DoDestroy();
                        break;

                    case MonoState.Incoming:
                        Log.Info2($"Calling {nameof(CallService.Reject)} for call '{Call.Id}', as call is in {Call.State} state");
                        CallService.Reject(Call.Id);
                        break;

                    default:
                        Log.Info2($"Calling {nameof(CallService.TryToDisconnecting)} for call '{Call.Id}'");
                        CallService.TryToDisconnecting(Call.Id);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        public override void OnSilence()
        {
            Log.Info2($"Android telecom subsystem wants to silence call '{Call.Id}' in state {Call.State}");

            // Only the ringing sound stops, and the call's state is not changed.
            Core.Audio.Instance.StopSound(Core.Sound.Ringing);
        }

        public override void OnAnswer()
        {
            Log.Info2($"Android telecom subsystem wants to answer call '{Call.Id}' (State={Call.State}, Capabilities=[{Call.Capabilities}])");

            try
            {
                // When the call cannot be accepted, SyncCallState pushes the engine state again so
                // Telecom drops the answer it assumed.
                if (Call.IsReadyForAccepting())
                {
                    CallService.ShowSoftPhoneView(ShowViewType.IncomingCall, true);
                    Call.Accept();
                }
                else
                {
                    Log.Warn2($"Cannot answer call '{Call.Id}', because State={Call.State}, Capabilities=[{Call.Capabilities}]");
                    SyncCallState();
                }
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        /// <summary>
        /// The video state is only logged, and the call is answered as audio.
        /// </summary>
        public override void OnAnswer(VideoProfileState videoState)
        {
            Log.Info2($"Android telecom subsystem wants to answer call '{Call.Id}' with {nameof(videoState)}={videoState}");

            // No VideoCalls so far
            OnAnswer();
        }

        public override void OnReject()
        {
            Log.Info2($"Android telecom subsystem wants to reject call '{Call.Id}' (State={Call.State}, Capabilities=[{Call.Capabilities}])");

            try
            {
                if (Call.IsReadyForRejecting())
                {
                    CallService.Reject(Call.Id);
                }
                else
                {
                    Log.Warn2($"Cannot reject call '{Call.Id}', because State={Call.State}, Capabilities=[{Call.Capabilities}]");
                    SyncCallState();
                }
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        public override void OnHold()
        {
            base.OnHold();
            Log.Info2($"Android telecom subsystem wants to put call '{Call.Id}' on hold (State={Call.State}, Capabilities=[{Call.Capabilities}])");

            try
            {
                // Hold is refused unless this call is connected or when any call in the service is
                // already held, so at most one call is put on hold through this path.
                if (Call.State != MonoState.Connected)
                {
                    Log.Warn2($"Cannot hold call '{Call.Id}', because State={Call.State} != {MonoState.Connected}");
                    return;
                }

                if (CallService.Calls.Any(call => call.State == MonoState.Held))
                {
                    Log.Warn2($"Cannot hold call '{Call.Id}', because another call is currently on hold");
                    return;
                }

                CallService.Hold(Call.Id);
            }
            catch (Exception ex)
            {
                Log.Error2(ex);
            }
        }

        public override void OnUnhold()
        {
            base.OnUnhold();
            Log.Info2($"Android telecom subsystem wants to unhold call '{Call.Id}' (State={Call.State}, Capabilities=[{Call.Capabilities}])");

            // Wait until previous call is disconnected, otherwise the unhold fails
            s_WaitDisconnectFinishedTask.ContinueWith(_ =>
            {
                try
                {
                    if (CallService.Calls.Any(call => call.State == MonoState.Connected))
                    {
                        Log.Info2($"Calling {nameof(CallService.SwapHold)} for call '{Call.Id}'");
                        CallService.SwapHold(Call.Id);
                    }
                    else
                    {
                        Log.Info2($"Calling {nameof(CallService.Unhold)} for call '{Call.Id}'");
                        CallService.Unhold(Call.Id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error2(ex);
                }
            });
        }

        /// <summary>
        /// Idempotent: the flag is set before any teardown, so a repeated call from the state
        /// handler, OnDisconnect or OnAbort does nothing.
        /// </summary>
        public void DoDestroy()
        {
            if (_isDestroyed)
            {
                return;
            }

            _isDestroyed = true;

            // Captured before SetDisconnected below changes State, so the choice of cause uses the
            // state the connection had on entry.
            var state = State;
            Log.Info2($"Destroying {nameof(TelecomConnection)} for Call '{Call.Id}' (Call.State={Call.State}, TelecomConnection.State={state})");

            Call.PropertyChanged -= OnCallPropertyChanged;
            AudioDeviceSwitchManager.RemoveAudioDeviceSwitcher(this);

            // A cause is supplied only if none was set earlier. For example, a connection still
            // ringing gets Missed, one active or holding gets Remote, and any other state gets
            // Unknown.
            if (DisconnectCause is null)
            {
                switch (state)
                {
                    case ConnectionState.Ringing:
                        Log.Info2($"Setting DisconnectCause {(global::Android.Telecom.Causes.Missed)} for Call '{Call.Id}'");
                        SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Missed));
                        break;

                    case ConnectionState.Holding:
                    case ConnectionState.Active:
                        Log.Info2($"Setting DisconnectCause {(global::Android.Telecom.Causes.Remote)} for Call '{Call.Id}'");
                        SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Remote));
                        break;

                    default:
                        Log.Info2($"Setting DisconnectCause {(global::Android.Telecom.Causes.Unknown)} for Call '{Call.Id}'");
                        SetDisconnected(new DisconnectCause(global::Android.Telecom.Causes.Unknown));
                        break;
                }
            }

            // Completes the shared wait task if this connection created it, which lets pending
            // unhold continuations run before the connection is destroyed.
            _disconnectFinishedTcs?.TrySetResult(true);
            Destroy();
        }
        #endregion

        #region IAudioDeviceSwitcher

        IReadOnlyCollection<IAudioDevice> IAudioDeviceSwitcher.AvailableAudioDevices => _availableAudioDevices;

        IAudioDevice IAudioDeviceSwitcher.ActiveAudioDevice => _activeAudioDevice;

        /// <summary>
        /// Converts the user's device choice into a Telecom route, and a null device is ignored.
        /// </summary>
        void IAudioDeviceSwitcher.SetAudioRoute(IAudioDevice device)
        {
            if (device == null)
            {
                return;
            }

            Log.Info2($"User selected audio device {device}");

            switch (device.Type)
            {
                case AudioOutput.Receiver:
                    SetAudioRoute(CallAudioRoute.Earpiece);
                    break;

                case AudioOutput.Speaker:
                    SetAudioRoute(CallAudioRoute.Speaker);
                    break;

                case AudioOutput.Headset:
                    SetAudioRoute(CallAudioRoute.WiredHeadset);
                    break;

                case AudioOutput.HeadsetBluetooth:
                    // A Bluetooth entry is matched by its address Id against this connection's
                    // supported Bluetooth devices and requested directly. Without a match, or for
                    // an entry that carries no address, the generic Bluetooth route is used
                    // instead.
                    if(device is AudioDevice<string> btDevice)
                    {
                        var bluetoothDevice = CallAudioState?.SupportedBluetoothDevices?.FirstOrDefault(d => Equals(d.Address, btDevice.Id));
                        if (bluetoothDevice != null)
                        {
                            Log.Info2($"{nameof(RequestBluetoothAudio)} ({bluetoothDevice})");
                            RequestBluetoothAudio(bluetoothDevice);
                            return;
                        }
                    }
                    Log.Info2($"Requested BluetoothDevice not found; Calling {nameof(SetAudioRoute)}({CallAudioRoute.Bluetooth}) instead.");
                    SetAudioRoute(CallAudioRoute.Bluetooth);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the device list and the active device from a Telecom audio state, and a null
        /// state leaves the previous snapshot unchanged.
        /// </summary>
        void UpdateAudioState(CallAudioState state)
        {
            if(state == null)
            {
                return;
            }

            var audibleDevices = new List<IAudioDevice>();
            IAudioDevice activeDevice = null;

            // The list is built in a fixed order from the route mask. A mask of Earpiece and
            // Speaker, for example, yields a Receiver entry followed by a Speaker entry.
            if ((state.SupportedRouteMask & CallAudioRoute.Earpiece) != 0)
            {
                audibleDevices.Add(new AudioDevice(AudioOutput.Receiver, CallAudioState.AudioRouteToString(CallAudioRoute.Earpiece)));
            }

            if ((state.SupportedRouteMask & CallAudioRoute.Speaker) != 0)
            {
                audibleDevices.Add(new AudioDevice(AudioOutput.Speaker, CallAudioState.AudioRouteToString(CallAudioRoute.Speaker)));
            }

            if ((state.SupportedRouteMask & CallAudioRoute.WiredHeadset) != 0)
            {
                audibleDevices.Add(new AudioDevice(AudioOutput.Headset, CallAudioState.AudioRouteToString(CallAudioRoute.WiredHeadset)));
            }

            if (state.SupportedBluetoothDevices is { } supportedBluetoothDevices)
            {
                // On SDK 29 the name is read, since only the permission flag is true. On SDK 30
                // the alias is read. On SDK 31 and higher the alias is read with BluetoothConnect
                // granted; without it both flags are false, so the name becomes null and the
                // fallback label is used.
                var canGetBluetoothDeviceName = (int)Build.VERSION.SdkInt >= 30 && ((int)Build.VERSION.SdkInt < 31 /*Below Android 12*/ || AndroidApp.Context.CheckSelfPermission(global::Android.Manifest.Permission.BluetoothConnect) == global::Android.Content.PM.Permission.Granted);
                var hasBluetoothConnectPermission = (int)Build.VERSION.SdkInt < 31 || AndroidApp.Context.CheckSelfPermission(global::Android.Manifest.Permission.BluetoothConnect) == global::Android.Content.PM.Permission.Granted;

                foreach (var d in supportedBluetoothDevices)
                {
                    string deviceName = canGetBluetoothDeviceName ? d.Alias : hasBluetoothConnectPermission ? d.Name : null;
                    try
                    {
                        // The fallback label embeds the address. If building it throws, the error
                        // is logged and the raw address, or an empty string, is used.
                        deviceName ??= $"{AudioOutput.HeadsetBluetooth} ({d.Address})";
                    }
                    catch(Exception ex)
                    {
                        Log.Error2(ex);
                        deviceName ??= d.Address ?? "";
                    }
                    // Each Bluetooth entry keeps the device address as its Id, which SetAudioRoute
                    // and the active device lookup below match on.
                    audibleDevices.Add(new AudioDevice<string>(d.Address, AudioOutput.HeadsetBluetooth, deviceName));
                }
            }

            // WiredOrEarpiece is treated as the earpiece. For Bluetooth, the active device is
            // matched by address, and if there is no match a generic Bluetooth entry is created
            // that is not part of the available list.
            switch (state.Route)
            {
                case CallAudioRoute.Earpiece:
                case CallAudioRoute.WiredOrEarpiece:
                    activeDevice = audibleDevices.FirstOrDefault(d => d.Type == AudioOutput.Receiver);
                    break;

                case CallAudioRoute.Speaker:
                    activeDevice = audibleDevices.FirstOrDefault(d => d.Type == AudioOutput.Speaker);
                    break;

                case CallAudioRoute.WiredHeadset:
                    activeDevice = audibleDevices.FirstOrDefault(d => d.Type == AudioOutput.Headset);
                    break;

                case CallAudioRoute.Bluetooth:
                    var activeBtDevice = state.ActiveBluetoothDevice;
                    if (activeBtDevice != null)
                    {
                        activeDevice = audibleDevices.Where(d => d.Type is AudioOutput.HeadsetBluetooth)
                                                     .OfType<AudioDevice<string>>()
                                                     .FirstOrDefault(d => Equals(d.Id, activeBtDevice.Address));
                    }
                    activeDevice ??= new AudioDevice(AudioOutput.HeadsetBluetooth, CallAudioState.AudioRouteToString(CallAudioRoute.Bluetooth));
                    break;
            }

            // Used when nothing matched, for example when the route is Speaker but the mask did
            // not include the speaker.
            activeDevice ??= AudioDevice.Default;

            _availableAudioDevices = audibleDevices;
            _activeAudioDevice = activeDevice;

            // DoDestroy has already removed this switcher, so registering again after teardown is
            // skipped.
            if(_isDestroyed == false)
            {
                AudioDeviceSwitchManager.SetAudioDeviceSwitcher(this);
            }
        }

        #endregion
    }
}
