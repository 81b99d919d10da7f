/*
 * Drives the softphone call screen. It takes the shared softphone model from GetInstance and
 * exposes its selected call and button states as bindable properties and commands. It also shows
 * the current audio output as an icon and a label. The constructor subscribes to the model's
 * PropertyChanged and to Audio.Instance.StateChanged, then runs the audio handler once. When the
 * model reports that all calls have ended, ExitSoftphone removes both handlers, navigates away and
 * disposes this instance on the main thread. Dispose also removes the handlers and disposes the
 * wrapped model.
 */
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using SoldeTor.Environment;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.ViewModels;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
    /// <summary>
    /// Softphone dialog window view model.
    /// </summary>
    public class ViewModelSoftphone: ViewModelBase
    {
        /// <summary>
        /// Building blocks icons provided by the agent for the audio device selection control.
        /// </summary>
        private const string AUDIODEVICEICON_LOUDSPEAKER_OFF = "SoftphoneLoudSpeakerOff.png";
        /// <summary>
        /// Audio_StateChanged chooses one of these icon names; it picks a drop-down variant only
        /// when it finds a Bluetooth headset or more than two audio devices.
        /// </summary>
        private const string AUDIODEVICEICON_LOUDSPEAKER_ON = "SoftphoneLoudSpeakerOn.png";
        private const string AUDIODEVICEICON_LOUDSPEAKER_DROPDOWN = "SoftphoneLoudSpeakerDropDown.png";
        private const string AUDIODEVICEICON_LOUDSPEAKER_OFF_DROPDOWN = "SoftphoneLoudSpeakerOffDropDown.png";
        private const string AUDIODEVICEICON_BLUETOOTH_ON = "SoftphoneBluetoothOn.png";
        private string _audioDeviceText;
        /// <summary>
        /// Each of these command fields is created on the first read of its property and then
        /// reused, so bindings keep getting the same Command instance.
        /// </summary>
        private Command _disconnectCommand;
        private Command _acceptCommand;
        private Command _rejectCommand;
        private Command _digitCommand;
        private Command _setMuteCommand;
        private Command _loudSpeakerCommand;
        private Command _showDialPadCommand;
        private Command _holdCommand;
        private ISoftphoneViewModel _softphoneViewModel;
        /// <summary>
        /// Serializes ToggleMute calls made through this instance's mute command.
        /// </summary>
        private readonly object _lock = new object();
        private bool _isControlPanelVisible = true;
        /// <summary>
        /// Shows the loudspeaker-off icon until the constructor's first Audio_StateChanged call
        /// replaces it.
        /// </summary>
        private ImageSource _audioDeviceIcon = AUDIODEVICEICON_LOUDSPEAKER_OFF;
        #region ctor

        public ViewModelSoftphone()
        {
            // Any failure during setup is logged and swallowed, so the instance is still built; if
            // GetInstance throws, SoftphoneViewModel stays null.
            try
            {
                // -- init ressources
                SoftphoneViewModel = global::SoldeTor.Softphone.Core.ViewModels.SoftphoneViewModel.GetInstance();
                // remove handler first, just for be safe. (otherwise the finalizer will be never called)
                SoftphoneViewModel.PropertyChanged -= OnSoftphoneViewModelOnPropertyChanged;
                SoftphoneViewModel.PropertyChanged += OnSoftphoneViewModelOnPropertyChanged;
                // remove handler first, just for be safe. (otherwise the finalizer will be never called)
                Audio.Instance.StateChanged -= Audio_StateChanged;
                Audio.Instance.StateChanged += Audio_StateChanged;
                LogSoftphone.Instance.Info("SoftPhone Window started.");
                // Called by hand once so the icon and label match the current output right away,
                // instead of waiting for the next StateChanged event.
                this.Audio_StateChanged();
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error(ex);
            }
        }
        /// <summary>
        /// Event handler for Softphone view model property changed
        /// </summary>
        /// <param name="s"> sender object</param>
        /// <param name="e"> handles event data</param>
        private void OnSoftphoneViewModelOnPropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs on every property change of the softphone model; comparing with true also
            // treats a null model as not ended.
            if (SoftphoneViewModel?.IsAllCallsEnded == true)
            {
                this.ExitSoftphone();
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Close current Softphone window and switch to connect tab.
        /// </summary>
        public Command CloseCommand{
            // Builds a new Command on each read instead of caching it; the command pops the top
            // modal page on the main thread.
            get {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(async () => await NavigationManager.Instance.PopModalAsync());
                });
            }
        }

        /// <summary>
        /// Only the constructor assigns this through the setter; DestroyViewModel clears the
        /// backing field directly.
        /// </summary>
        public ISoftphoneViewModel SoftphoneViewModel
        {
            get
            {
                return _softphoneViewModel;
            }
            private set
            {
                Set(ref _softphoneViewModel, value);
            }
        }

        /// <summary>
        /// Reads through to the softphone model on every get, so it needs SoftphoneViewModel to be
        /// set.
        /// </summary>
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.SelectedCall))]
        public ICallViewModel SelectedCall
        {
            get
            {
                return SoftphoneViewModel.SelectedCall;
            }
        }

        public bool IsSpeakerOn
        {
            // Has no backing field or setter; Audio_StateChanged raises its change notice by hand
            // because the audio state lives outside this class.
            get { return Audio.Instance?.AudioOutput == AudioOutput.Speaker; }
        }

        public ImageSource AudioDeviceIcon
        {
            get { return _audioDeviceIcon; }
            private set
            {
                Set(ref _audioDeviceIcon, value);
            }
        }

        public string AudioDeviceText
        {
            get { return _audioDeviceText; }
            private set
            {
                Set(ref _audioDeviceText, value);
            }
        }

        public String BtnCloseKeypadText
        {
            get {
                return Texts.SoftPhone_BtnCloseKepadText;
            }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsAcceptButtonVisible))]
        public bool IsAcceptButtonVisible
        {
            get { return SoftphoneViewModel.IsAcceptButtonVisible; }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsRejectButtonVisible))]
        public bool IsRejectButtonVisible
        {
            get { return SoftphoneViewModel.IsRejectButtonVisible; }
        }

        /// <summary>
        /// Starts true; each run of the dial pad command flips it.
        /// </summary>
        [DependsOn(nameof(SoftphoneViewModel))]
        public bool IsControlPanelVisible
        {
            get { return _isControlPanelVisible; }
            set
            {
                Set(ref _isControlPanelVisible, value);
            }
        }

        #endregion

        #region Commands
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsDisconnectButtonActive))]
        public ICommand DisconnectCommand
        {
            get
            {
                // The execute action does nothing when no call is selected, because of the ?.
                // operator; the can-execute check reads the model's flag each time it is
                // evaluated.
                return _disconnectCommand ?? (_disconnectCommand = new Command(
                    () => SoftphoneViewModel.SelectedCall?.Disconnect(),
                       () => { return SoftphoneViewModel.IsDisconnectButtonActive; }));
            }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsAcceptButtonActive))]
        public ICommand AcceptCommand
        {
            get
            {
                return _acceptCommand ?? (_acceptCommand = new Command(
                    () =>
                    {
                        SoftphoneViewModel.SelectedCall?.Accept();
                    },
                    () => { return SoftphoneViewModel.IsAcceptButtonActive; }));
            }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsRejectButtonActive))]
        public ICommand RejectCommand
        {
            get
            {
                return _rejectCommand ?? (_rejectCommand = new Command(
                    () => SoftphoneViewModel.SelectedCall?.Reject(),
                       () => { return SoftphoneViewModel.IsRejectButtonActive; }));
            }
        }

        [DependsOn(nameof(SelectedCall))]
        public ICommand DigitCommand
        {
            // The parameter is cast with as, so a non-string parameter reaches SendDtmfTones as
            // null.
            get { return _digitCommand ?? (_digitCommand = new Command((commandParameter) => SoftphoneViewModel.SelectedCall?.SendDtmfTones(commandParameter as String))); }
        }

        [DependsOn(nameof(SoftphoneViewModel))]
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsMuteButtonActive))]
        public ICommand SetMuteCommand
        {
            get
            {
                // Enabled only when a call is selected and the model allows muting; with no call
                // selected, SelectedCallId is Guid.Empty and the command stays disabled.
                return _setMuteCommand ?? (_setMuteCommand = new Command(OnSetMuteCommand,
                        () => { return SoftphoneViewModel.SelectedCallId != Guid.Empty && SoftphoneViewModel.IsMuteButtonActive; }));
            }
        }


        private void OnSetMuteCommand()
        {
            // Errors from toggling are logged and not rethrown to whatever invoked the command.
            try
            {
                lock (_lock)
                {
                    SoftphoneViewModel.ToggleMute();
                }
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error(ex);
            }
        }
        
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsKeypadButtonActive))]
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.ErrorMessage))]
        public ICommand ShowDialPadCommand
        {
            get
            {
                // Enabled only while the keypad button is active and the model has no error
                // message; a null and an empty ErrorMessage both count as no error.
                return _showDialPadCommand ?? (_showDialPadCommand = new Command(OnShowDialPadCommand,
                    () => { return SoftphoneViewModel.IsKeypadButtonActive && string.IsNullOrEmpty(SoftphoneViewModel.ErrorMessage); }));
            }
        }

        private void OnShowDialPadCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reads the field and writes through the property on the main thread, so each run
                // flips the value that bound views read.
                IsControlPanelVisible = !_isControlPanelVisible;
            });
        }

        [DependsOn(nameof(SoftphoneViewModel))]
        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsLoudspeakerButtonActive))]
        public ICommand LoudSpeakerCommand
        {
            get
            {
                // The can-execute check tests Audio.Instance for null as well as the model's
                // loudspeaker flag.
                return _loudSpeakerCommand ?? (_loudSpeakerCommand = new Command(OnLoudSpeakerCommand,
                    () => { return Audio.Instance != null && SoftphoneViewModel.IsLoudspeakerButtonActive; }));
            }
        }

        private void OnLoudSpeakerCommand()
        {
            try
            {
                // Change audio output, but not necessarily to the future state of the virtual button (e.g. mute button behind headset pressed can cancel the change)
                Audio.Instance?.ChangeOutput();
            }
            catch (Exception ex)
            {
                LogSoftphone.Instance.Error(ex);
            }
        }


        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsHoldButtonActive))]
        public ICommand HoldCommand
        {
            get
            {
                // Toggles hold on the selected call; nothing happens when no call is selected.
                return _holdCommand ?? (_holdCommand = new Command(
                    () => SoftphoneViewModel.SelectedCall?.ToggleHoldState(),
                       () => { return SoftphoneViewModel.IsHoldButtonActive; }));
            }
        }


        #endregion

        #region Transfer call commands

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsConsultationButtonActive))]
        public Command ConsultationCommand
        {
            get
            {
                // Like the other transfer commands, this builds a new Command on every read; it
                // opens the consultation view with Relayers.Consultation, while RedirectCommand
                // passes Relayers.Redirect to the same view.
                return new Command(() =>
                {
                    NavigationManager.Instance.DisplayViewConsultation(Relayers.Consultation);
                }, () => { return SoftphoneViewModel.IsConsultationButtonActive; });
            }
        }

        public Command ConsultationTransferCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Has no can-execute check, so the command is always enabled; the ?. operator
                    // skips the call when the model is null.
                    SoftphoneViewModel?.ConsultationTransfer();
                });
            }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsRedirectButtonEnabled))]
        public Command RedirectCommand
        {
            get
            {
                return new Command(() =>
                {
                    NavigationManager.Instance.DisplayViewConsultation(Relayers.Redirect);
                }, () => { return SoftphoneViewModel.IsRedirectButtonEnabled; });
            }
        }

        [DependsOn(nameof(SoftphoneViewModel), nameof(ISoftphoneViewModel.IsToggleButtonEnabled))]
        public Command ToggleCommand
        {
            get
            {
                return new Command(() =>
                {
                    SoftphoneViewModel.SwapHold();
                }, () => { return SoftphoneViewModel.IsToggleButtonEnabled; });
            }
        }
        #endregion

        private void Audio_StateChanged()
        {
            // Treated as a choice of outputs when a Bluetooth headset is reported or more than two
            // devices are listed; a null device list gives a null count, which compares as false.
            // Example: no headset and 3 devices gives true, so Speaker output shows the
            // loudspeaker drop-down icon and the label uses ViewSoftphone_AudioLabelText.
            var isBluetoothAvailable = (CALBEREL.SoldeTor.Environment.Core.Audio.Instance.IsBluetoothHeadsetAvailable || Audio.Instance.AvailableAudioDevices?.Count > 2);
            var currentAudioOutput = CALBEREL.SoldeTor.Environment.Core.Audio.Instance.AudioOutput;
            LogSoftphone.Instance.Info($"AudioOutput={currentAudioOutput}, IsBluetoothHeadsetAvailable={isBluetoothAvailable}");

            // Any output other than Speaker or BtHeadset falls to the default branch and shows an
            // off icon, with or without the drop-down.
            switch (currentAudioOutput)
            {
                case AudioOutput.Speaker:
                    AudioDeviceIcon = isBluetoothAvailable ? AUDIODEVICEICON_LOUDSPEAKER_DROPDOWN : AUDIODEVICEICON_LOUDSPEAKER_ON;
                    break;
                case AudioOutput.BtHeadset:
                    AudioDeviceIcon = AUDIODEVICEICON_BLUETOOTH_ON;
                    break;
                default:
                    AudioDeviceIcon = isBluetoothAvailable ? AUDIODEVICEICON_LOUDSPEAKER_OFF_DROPDOWN : AUDIODEVICEICON_LOUDSPEAKER_OFF;
                    break;
            }

            AudioDeviceText = isBluetoothAvailable ? Texts.ViewSoftphone_AudioLabelText : Texts.ViewSoftphone_SpeakerLabelText;
            RaisePropertyChanged(nameof(IsSpeakerOn));
        }


        public override void Dispose()
        {
            // Stops audio events first, then releases and disposes the softphone model, then lets
            // the base class clean up.
            CALBEREL.SoldeTor.Environment.Core.Audio.Instance.StateChanged -= Audio_StateChanged;
            DestroyViewModel();
            base.Dispose();
        }

        private void DestroyViewModel()
        {
            // Unsubscribes before disposing, so the model can no longer call into this instance;
            // clearing the field makes a second call do nothing. Members that read
            // SoftphoneViewModel without a null check assume this has not run yet.
            if (_softphoneViewModel != null)
            {
                _softphoneViewModel.PropertyChanged -= OnSoftphoneViewModelOnPropertyChanged;
            }
            _softphoneViewModel?.Dispose();
            _softphoneViewModel = null;
        }


        /// <summary>
        /// Show redistration window or pop all modals if softphone is opened from openElementSelection window in background.
        /// </summary>
        private async void ExitSoftphone()
        {
            LogSoftphone.Instance.Info("");
            // Both handlers are removed before navigating, so later property changes or audio
            // events do not run this method or the audio handler again while it awaits.
            if (SoftphoneViewModel != null)
            {
                SoftphoneViewModel.PropertyChanged -= OnSoftphoneViewModelOnPropertyChanged;
            }
            CALBEREL.SoldeTor.Environment.Core.Audio.Instance.StateChanged -= Audio_StateChanged;
            // The current main page decides the route: if the call screen is itself the main page,
            // the connect view is shown with the stored credential validity; otherwise the
            // softphone sits on the modal stack and all modals are popped.
            var isMainWindow = Xamarin.Forms.Application.Current.MainPage is ViewSoftphoneCall;

            try
            {
                if (isMainWindow)
                {
                    // Show redistration window if soft phone is opened from registration window and has error
                    LogSoftphone.Instance.Info("Zeigen Hauptfenster");
                    NavigationManager.Instance.DisplayViewConnect(Settings.Settings.WebAppCredentialValid);
                }
                else
                {
                    LogSoftphone.Instance.Info("Schließen alle Popup fenster");
                    // Close soft phone window if openned from openElementSelection window
                    await NavigationManager.Instance.PopAllModalsInModalStackAsync();
                }
                
            }
            catch (Exception exception)
            {
                LogSoftphone.Instance.Error(exception);
            }
            // Runs even when navigation failed, so handlers are always released; async void means
            // callers never see errors here. A call's end can start this off the main thread, so the
            // release runs on the main thread, where the screen's bindings read this view model.
            Device.BeginInvokeOnMainThread(this.Dispose);
        }


        /// <summary>
        /// If the exception's Data holds a NoError key, only its message is shown; otherwise the
        /// message gets a FAILED prefix and the calling member's name, which CallerMemberName fills
        /// in. Example: called from a method named Accept with the message Timeout, the alert reads
        /// 'FAILED: Accept / Timeout'. A null Data counts as no key.
        /// </summary>
        private async Task ReportExceptionToUser(Exception ex, [CallerMemberName] string callerMemberName = "")
        {
            if (ex.Data?.Contains("NoError")==true)
            {
                await NavigationManager.Instance.DisplayAlert(Texts.App, ex.Message, Texts.OK);
            }
            else
            {
                await NavigationManager.Instance.DisplayAlert(Texts.App, "FAILED: " + callerMemberName + " / " + ex.Message, Texts.OK);
            }
        }
    }
}
