/*
 * Presents one ICall to the screen. The constructor subscribes to the call's property changes, to
 * the partner's contact id changes and to the shared avatar provider, and starts a one-second
 * clock if the call has already started. Each change of the call is raised again on the main
 * thread under the view model's own property names. The [DependsOn] attributes then let the base
 * class pass that change on to derived properties such as CanAnswer, Header or SpentTime. Commands
 * go straight through to the call, and Dispose must be called to detach every handler and stop the
 * clock.
 */
using System;
using System.ComponentModel;
using System.IO;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Services;
using SoldeTor.Utility.Server.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SoldeTor.Softphone.Core.ViewModels
{
    /// <summary>
    /// View model of one call: passes the call's values and commands to the screen and raises the
    /// changes of the call under its own property names.
    /// </summary>
    public class CallViewModel : NotifyPropertyChangedBase, ICallViewModel
    {
        /// <summary>
        /// Stands for "no call": wraps Call.Empty.
        /// </summary>
        public static readonly ICallViewModel Empty = new CallViewModel(Call.Empty);

        /// <summary>
        /// Read by FontSize, so the selected call in a list of calls stands out from the others.
        /// </summary>
        private const int SelectedFontSize = 18;
        private const int FontSizeOfOthers = 14;

        private readonly ICall _call;
        private bool _isSelected;
        /// <summary>
        /// True while a timer is scheduled. It keeps RunClock from starting a second timer, and
        /// both the timer's own tick and Dispose clear it.
        /// </summary>
        private bool _clockRunning;
        private ImageSource _partnerAvatar;
        /// <summary>
        /// Taken once from the shared instance. If it is null, no avatar is ever requested, so
        /// PartnerAvatar stays null.
        /// </summary>
        private readonly IAvatarProvider _avatarProvider = AvatarProvider.Instance;

        public CallViewModel(ICall call)
        {
            // A null call is rejected at once, because every member of this class reads _call.
            _call = call ?? throw new ArgumentNullException(nameof(call));
            _call.PropertyChanged += OnCallPropertyChanged;
            if (_avatarProvider != null)
            {
                // The handler is attached before the first request, so an answer delivered while
                // Request is still running also reaches OnAvatarResolved.
                _avatarProvider.AvatarResolved += OnAvatarResolved;
                _call.Partner.ContactIdChanged += OnContactIdChanged;
                _avatarProvider.Request(_call.Partner.ContactId);
            }
            // This does nothing for a call that has not started yet. Its clock is started later,
            // by OnCallPropertyChanged, when IsStarted changes.
            RunClock();
        }

        /// <summary>
        /// The engine changes the call on its own threads; the screen hears of it on the main thread.
        /// </summary>
        private void OnCallPropertyChanged(object sender, PropertyChangedEventArgs e) => MainThread.BeginInvokeOnMainThread(() =>
        {
            // SentDtmfTones is renamed to DtmfTones, and every other name is raised as it is. The
            // base class then raises the dependents: a change of State also raises IsStarted,
            // IsEnded, IsOnHold, Description, SpentTime, Header and the IsReadyFor properties.
            RaisePropertyChanged(e.PropertyName switch
            {
                nameof(ICall.SentDtmfTones) => nameof(DtmfTones),
                _ => e.PropertyName
            });
            // This lets a call that starts after the view model was made get its clock. A repeated
            // IsStarted change is ignored by the guard in RunClock.
            if (e.PropertyName == nameof(ICall.IsStarted))
            {
                RunClock();
            }
        });

        /// <summary>
        /// The partner's contact may be known only after the call came in (an early call).
        /// </summary>
        private void OnContactIdChanged(object sender, string contactId) => _avatarProvider.Request(contactId);

        /// <summary>
        /// The provider answers the requests of all callers; the picture of this call's partner is kept.
        /// </summary>
        private void OnAvatarResolved(object sender, AvatarData avatar)
        {
            // Answers meant for other contacts, and answers without an image, are dropped. The ids
            // are compared without regard to case, and a missing partner matches nothing.
            if (avatar.HasImage && string.Equals(avatar.Id, _call.Partner?.ContactId, StringComparison.OrdinalIgnoreCase))
            {
                // The byte array is captured, so every time the image source opens its stream it
                // gets a new MemoryStream over the same bytes.
                var image = avatar.Image;
                MainThread.BeginInvokeOnMainThread(() => PartnerAvatar = ImageSource.FromStream(() => new MemoryStream(image)));
            }
        }

        /// <summary>
        /// While the call is started, its time changes every second.
        /// </summary>
        private void RunClock()
        {
            // The guard keeps at most one timer per view model and never times a call that has not
            // started.
            if (_clockRunning || !_call.IsStarted)
            {
                return;
            }

            _clockRunning = true;
            // Device.StartTimer calls the callback every second for as long as the callback
            // returns true.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // The clock stops once the call is ended or no longer started, or once Dispose has
                // cleared the flag. Returning false ends the timer, and a later start of the call
                // can schedule a new one. For example, a call started at 0 s raises SpentTime at 1
                // s, 2 s and so on until it ends.
                _clockRunning = _clockRunning && _call.IsStarted && !_call.IsEnded;
                if (_clockRunning)
                {
                    RaisePropertyChanged(nameof(SpentTime));
                }
                return _clockRunning;
            });
        }

        public Guid CallId => _call.Id;

        [DependsOn(nameof(State))]
        public bool IsStarted => _call.IsStarted;

        [DependsOn(nameof(State))]
        public bool IsEnded => _call.IsEnded;

        [DependsOn(nameof(State))]
        public bool IsOnHold => _call.IsOnHold;

        /// <summary>
        /// Uses the display name when there is one, otherwise the number. The result is null when
        /// there is no partner.
        /// </summary>
        public string Partner
            => string.IsNullOrEmpty(_call.Partner?.DisplayName) ? _call.Partner?.Number : _call.Partner.DisplayName;

        public ImageSource PartnerAvatar
        {
            get => _partnerAvatar;
            private set => Set(ref _partnerAvatar, value);
        }

        public string DtmfTones => _call.SentDtmfTones;

        public IceConnectionState IceConnectionState => _call.IceConnectionState;

        public CallIncomingState IncomingState => _call.IncomingState;

        public CallStreamState AudioStreamState => _call.AudioStreamState;

        public MonoState State => _call.State;

        public WebRTCState WebRTCState => _call.WebRTCState;

        public bool IsInbound => _call.IsInbound;

        [DependsOn(nameof(AudioStreamState))]
        public bool IsStreamInTerminalState => _call.IsStreamInTerminalState;

        /// <summary>
        /// Read on every SpentTime evaluation, so the shown time is always computed from the call
        /// rather than counted by the timer.
        /// </summary>
        public TimeSpan DurationTime => _call.GetTimePassed();

        public CallCapability Capabilities => _call.Capabilities;

        /// <summary>
        /// CallCapability is used as a set of bits. Each Can property tests one bit, and all of
        /// them are raised together whenever Capabilities changes.
        /// </summary>
        [DependsOn(nameof(Capabilities))]
        public bool CanAnswer => Capabilities.HasFlag(CallCapability.CanAnswer);

        [DependsOn(nameof(Capabilities))]
        public bool CanDrop => Capabilities.HasFlag(CallCapability.CanDrop);

        [DependsOn(nameof(Capabilities))]
        public bool CanHold => Capabilities.HasFlag(CallCapability.CanHold);

        [DependsOn(nameof(Capabilities))]
        public bool CanUnhold => Capabilities.HasFlag(CallCapability.CanUnhold);

        [DependsOn(nameof(Capabilities))]
        public bool CanStartConsultation => Capabilities.HasFlag(CallCapability.CanStartConsultation);

        /// <summary>
        /// The readiness checks are computed by the call from its state and incoming state, so they
        /// are raised again when either of those changes.
        /// </summary>
        [DependsOn(nameof(State))]
        [DependsOn(nameof(IncomingState))]
        public bool IsReadyForReject => _call.IsReadyForRejecting();

        [DependsOn(nameof(State))]
        [DependsOn(nameof(IncomingState))]
        public bool IsReadyForAccept => _call.IsReadyForAccepting();

        [DependsOn(nameof(State))]
        public bool IsReadyForDisconnect => _call.IsReadyForDisconnectingCallState();

        public bool IsInClosingCallState() => _call.IsInClosingCallState();

        [DependsOn(nameof(State))]
        public bool IsReadyForHold => _call.IsReadyForHolding();

        [DependsOn(nameof(State))]
        public bool IsReadyForUnhold => _call.IsReadyForUnholding();

        public void Disconnect() => _call.Disconnect();

        public void Accept() => _call.Accept();

        public void Reject() => _call.Reject();

        public void SendDtmfTones(string toneString) => _call.SendDtmfTones(toneString);

        public void ToggleHoldState() => _call.ToggleHoldState();

        public bool IsMuted => _call.IsMuted;

        public bool SetMute(bool isMute) => _call.SetMute(isMute);

        /// <summary>
        /// This is the state's enum text, which Header shows until the call starts.
        /// </summary>
        [DependsOn(nameof(State))]
        public string Description => $"{State}";

        [DependsOn(nameof(Partner))]
        [DependsOn(nameof(State))]
        public string MultiCallDescription => $"{Partner} ({State})";

        /// <summary>
        /// Time since the call started, as m:ss or h:mm:ss; empty before the start.
        /// </summary>
        [DependsOn(nameof(State))]
        public string SpentTime
        {
            get
            {
                if (!IsStarted)
                {
                    return string.Empty;
                }

                var time = DurationTime;
                // The format switches at one hour. For example, 59 min 5 s gives "59:05", and 1 h
                // 2 min 3 s gives "1:02:03".
                return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
            }
        }

        /// <summary>
        /// Before the start this is the state text, and afterwards the running time. The clock's
        /// SpentTime event raises it again every second.
        /// </summary>
        [DependsOn(nameof(State))]
        [DependsOn(nameof(SpentTime))]
        public string Header => IsStarted ? SpentTime : Description;

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        [DependsOn(nameof(IsSelected))]
        public int FontSize => IsSelected ? SelectedFontSize : FontSizeOfOthers;

        /// <summary>
        /// Calls that are not selected are drawn half transparent.
        /// </summary>
        [DependsOn(nameof(IsSelected))]
        public double Opacity => IsSelected ? 1.0 : 0.5;

        /// <summary>
        /// Detaches from the call and from the provider, so neither of them keeps this view model
        /// alive. Clearing _clockRunning makes the next timer tick return false. The base Dispose
        /// then drops any followed subscriptions.
        /// </summary>
        public override void Dispose()
        {
            _call.PropertyChanged -= OnCallPropertyChanged;
            if (_avatarProvider != null)
            {
                _avatarProvider.AvatarResolved -= OnAvatarResolved;
                _call.Partner.ContactIdChanged -= OnContactIdChanged;
            }
            _clockRunning = false;
            base.Dispose();
        }
    }
}
