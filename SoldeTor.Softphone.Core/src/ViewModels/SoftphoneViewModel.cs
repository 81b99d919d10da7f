/*
 * Presents the call service's calls to a Xamarin.Forms view as a list of call view models plus one
 * selected call, and derives button flags, header texts and an error banner from them. The
 * constructor copies the service's current calls and then subscribes to its events. Collection
 * changes and selection updates are applied on the main thread, and Dispose unsubscribes and
 * empties the list. Active messages are kept as a flag set in _messageCodes; each add or remove
 * picks the one App-source message to show and, in the audio part of the class, starts or stops
 * its mapped sound. Init must run once before GetInstance, which hands out a fresh copy of the
 * stored instance on every call.
 */
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Utility.Hub;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SoldeTor.Softphone.Core.DependencyInjection;
using System.Collections.ObjectModel;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;
using SoldeTor.Softphone.Core.Engine;
using Xamarin.Essentials;
using SoldeTor.Softphone.Core.Engine.SoftphoneDtos;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;

namespace SoldeTor.Softphone.Core.ViewModels
{
    public partial class SoftphoneViewModel : NotifyPropertyChangedBase, ISoftphoneViewModel
    {
        /// <summary>
        /// Source of the call service, the server event hub and the logger; every handler and
        /// command in this class goes through it.
        /// </summary>
        private readonly IDependencyContainer _dependencyResolver;
        /// <summary>
        /// Guid.Empty means no call is selected; it changes only through the SelectedCallId setter.
        /// </summary>
        private Guid _selectedCallId = Guid.Empty;
        private string _errorMessageTitle;
        private string _errorMessage;
        private bool _isMuted;

        /// <summary>
        /// Bit flags of every message now active: OR adds a code, AND NOT removes one, and Empty
        /// means no banner.
        /// </summary>
        private MessageCode _messageCodes = MessageCode.Empty;
        /// <summary>
        /// Guards the compare-and-set of _messageCodes in UpdateMessageCode.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Filled by the constructor and afterwards changed inside main-thread callbacks; its count
        /// drives several visibility flags below.
        /// </summary>
        public ObservableCollection<ICallViewModel> Calls { get; } = new ObservableCollection<ICallViewModel>();

        private ICallViewModel _selectedCall;

        #region static

        /// <summary>
        /// Template stored by Init; GetInstance never returns it directly, only copies of it.
        /// </summary>
        private static SoftphoneViewModel _instance;

        /// <summary>
        /// Requires Init to have run first. Each call builds a new view model with its own event
        /// subscriptions, which stay attached until that copy is disposed.
        /// </summary>
        public static SoftphoneViewModel GetInstance()
        {
            return _instance.Copy();
        }

        public static void Init(IDependencyContainer dependencyContainer)
        {
            _instance = new SoftphoneViewModel(dependencyContainer);
        }

        #endregion
       
        /// <summary>
        /// Service states that CheckActiveCalls treats as idle: in any of them the banner and the
        /// message sounds are cleared.
        /// </summary>
        private readonly MultiState[] _idleSoftphoneStates = {
              MultiState.LineInService,
              MultiState.Empty,
              MultiState.LineOutOfService,
              MultiState.NotInService
        };

        /// <summary>
        /// Message codes that carry a sound. Lookups use the exact key, so only a code equal to
        /// AppOutgoingCall plays Call, and a combined flag value finds nothing.
        /// </summary>
        private readonly Dictionary<MessageCode, Sound> _messageToSoundMapping = new Dictionary<MessageCode, Sound>
        {
            {MessageCode.AppOutgoingCall, Sound.Call},
        };

        /// <summary>
        /// Calls are loaded before subscribing, so the list starts from the service's current calls
        /// and later changes arrive as events.
        /// </summary>
        public SoftphoneViewModel(IDependencyContainer dependencyContainer)
        {
            _dependencyResolver = dependencyContainer;
            GenerateCallViewModels();
            AttachSoftPhoneEvents();
        }

		private void GenerateCallViewModels()
		{
            // Keeps the service's order. Selection is read from the service only when at least one
            // call exists; otherwise SelectedCallId keeps its value.
            _dependencyResolver.CallService.Calls.Select(MapCallToViewModel).ForEach(Calls.Add);
            if (Calls.Any())
            {
                _dependencyResolver.LogSoftphone.Info2("");
                AssignSelectedCallId();
            }
        }

        private void AssignSelectedCallId()
        {
            SelectedCallId = _dependencyResolver.CallService.SelectedCall.Id;
        }

        private CallViewModel MapCallToViewModel(ICall call) => new CallViewModel(call);

        private void CallService_CallCollectionChanged(object sender, IEnumerable<(ICall itemCall, CallChangeActionType action)> changes)
        {
            // Posts the whole batch to the main thread, so Calls and the raised properties change
            // only there.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _dependencyResolver.LogSoftphone.Info2($"{changes}");
                // A null batch means the list is rebuilt from the service instead of being
                // patched.
                if (changes == null)
                    ReloadCalls();
                else
                {
                    foreach ((var itemCall, var action) in changes)
                    {
                        _dependencyResolver.LogSoftphone.Info2($"{action}");
                        // Actions other than added or removed are ignored.
                        if (action == CallChangeActionType.CallAdded)
                            Calls.Add(MapCallToViewModel(itemCall));
                        else if (action == CallChangeActionType.CallRemoved)
                            RemoveCall(itemCall.Id);
                    }
                }

                // Call changes
                RaisePropertyChanged(nameof(HasMultipleCalls));
                RaisePropertyChanged(nameof(HasOneCall));
                RaisePropertyChanged(nameof(IsConsultationButtonVisible));
                RaisePropertyChanged(nameof(IsConsultationButtonActive));
                RaisePropertyChanged(nameof(IsForwardButtonVisible));
                RaisePropertyChanged(nameof(IsRedirectButtonVisible));
                RaisePropertyChanged(nameof(IsRedirectButtonEnabled));
                RaisePropertyChanged(nameof(IsLoudspeakerButtonActive));
                RaisePropertyChanged(nameof(IsMuteButtonActive));
                RaisePropertyChanged(nameof(IsToggleButtonVisible));
                RaisePropertyChanged(nameof(IsToggleButtonEnabled));
                RaisePropertyChanged(nameof(IsHoldButtonVisible));
                RaisePropertyChanged(nameof(IsHoldButtonActive));

                // These two read every call, so they are refreshed after each batch too.
                RaisePropertyChanged(nameof(IsAllCallsEnded));
                RaisePropertyChanged(nameof(IsAnyCallStarted));
            });
        }

        /// <summary>
        /// An unknown id is ignored; the view model is disposed before it leaves the list.
        /// </summary>
        private void RemoveCall(Guid callId)
        {
            var callVM = Calls.FirstOrDefault(x => x.CallId == callId);
            if (callVM == null)
                return;

            callVM.Dispose();
            Calls.Remove(callVM);
        }

        private void ClearCalls()
        {
            // Removes from the front until empty; each pass looks up the first item by its own id,
            // so the count drops by one per pass.
            while (Calls?.Count > 0)
                RemoveCall(Calls?.FirstOrDefault()?.CallId ?? Guid.Empty);
        }

        /// <summary>
        /// Clearing the id first makes the reassignment inside GenerateCallViewModels a real
        /// change, so selection flags and SelectedCall are refreshed even when the service selects
        /// the same id as before.
        /// </summary>
        private void ReloadCalls()
        {
            ClearCalls();
            SelectedCallId = Guid.Empty;
            GenerateCallViewModels();
        }

        public Guid SelectedCallId
        {
            get => _selectedCallId;
            set
            {
                var lastSelectedId = _selectedCallId;
                // Set returns false for an unchanged value, so a repeated assignment neither logs
                // nor posts the update.
                if (!Set(ref _selectedCallId, value))
                    return;
                _dependencyResolver.LogSoftphone.Info2($"{nameof(SelectedCallId)} is changed from {lastSelectedId} to {_selectedCallId}");
                // Runs later on the main thread and reads the field then, so a quick series of
                // changes settles on the latest id. Example: with calls A and B and id B, A gets
                // IsSelected false, B true, and SelectedCall becomes B; an id with no match
                // unselects all and falls back to CallViewModel.Empty.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Calls.ForEach(call =>
                    {
                        call.IsSelected = _selectedCallId == call.CallId;
                    });
                    SelectedCall = Calls.FirstOrDefault(x => Equals(x.CallId, _selectedCallId)) ?? CallViewModel.Empty;
                });

            }
        }

        public ICallViewModel SelectedCall
        {
            // Returns CallViewModel.Empty instead of null before any selection.
            get => _selectedCall ?? CallViewModel.Empty;
            private set
            {
                var last = _selectedCall;
                if (Set(ref _selectedCall, value))
                    _dependencyResolver.LogSoftphone.Info2($"Selected call has been change from {last?.CallId} to {_selectedCall?.CallId} with state{_selectedCall?.State}");
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsMuted))]
        public bool IsMuted
        {
            get => SelectedCall?.IsMuted ?? false;
            set => Set(ref _isMuted, value);
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.CanAnswer))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForAccept))]
        public bool IsAcceptButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                // Both the capability and the readiness flag must hold.
                return SelectedCall.CanAnswer && SelectedCall.IsReadyForAccept;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.CanDrop))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForReject))]
        public bool IsRejectButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;
                return SelectedCall.CanDrop && SelectedCall.IsReadyForReject;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsOnHold))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsKeypadButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                // Disabled while the call is held, being set up, busy, in Repair or disconnecting,
                // and whenever an error message is shown.
                return !SelectedCall.IsOnHold
                       && SelectedCall.State != MonoState.Accepting
                       && SelectedCall.State != MonoState.Signaling
                       && SelectedCall.State != MonoState.Dialing
                       && SelectedCall.State != MonoState.Repair
                       && SelectedCall.State != MonoState.Busy
                       && SelectedCall.State != MonoState.Disconnecting
                       && String.IsNullOrEmpty(ErrorMessage) == true;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForDisconnect))]
        public bool IsDisconnectButtonActive => SelectedCall?.IsReadyForDisconnect == true;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.CanHold))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.CanUnhold))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForHold))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForUnhold))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsHoldButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                //It means we are disconnecting and shouldn't be able to trigger holding of other calls
                if (SelectedCall.State == MonoState.Disconnecting)
                    return false;
                
                if (SelectedCall.CanHold && SelectedCall.IsReadyForHold)
                    return true;

                // Either direction counts: active when the call can be held now or can be taken
                // off hold now.
                if (SelectedCall.CanUnhold && SelectedCall.IsReadyForUnhold)
                    return true;
                
                return false;

            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.CanStartConsultation))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        [DependsOn(nameof(Calls))]
        public bool IsConsultationButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                // Active only with exactly one call, and not while that call is signaling,
                // accepting, dialing, busy, in Repair or disconnecting.
                return Calls.Count == 1 &&
                       SelectedCall.State != MonoState.Signaling &&
                       SelectedCall.State != MonoState.Accepting &&
                       SelectedCall.State != MonoState.Dialing &&
                       SelectedCall.State != MonoState.Busy &&
                       SelectedCall.State != MonoState.Repair &&
                       SelectedCall.State != MonoState.Disconnecting;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForAccept))]
        public bool IsAcceptButtonVisible => SelectedCall?.IsReadyForAccept == true;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForReject))]
        public bool IsRejectButtonVisible => SelectedCall?.IsReadyForReject == true;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsEnded))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsStarted))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsInbound))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsReadyForReject))]
        public bool IsDisconnectButtonVisible
        {
            get
            {
                if (SelectedCall == null)
                    return false;
                // Example: an outbound call that is not ended shows Disconnect unless Reject is
                // offered; an inbound call shows it only once started, accepting or in Error.
                if (!SelectedCall.IsEnded
                    && (!SelectedCall.IsInbound
                    || SelectedCall.IsStarted
                    || SelectedCall.State == MonoState.Accepting
                    || SelectedCall.State == MonoState.Error))
                    return !SelectedCall.IsReadyForReject;
                
                return false;
            }
        }

        public bool IsHoldButtonVisible
        {
            // Has no DependsOn; CallService_CallCollectionChanged raises its change by hand.
            get { return Calls?.Count == 1; }
        }

        [DependsOn(nameof(Calls))]
        public bool IsConsultationButtonVisible => true;

        [DependsOn(nameof(Calls))]
        public bool IsForwardButtonVisible => Calls?.Count > 1;

        [DependsOn(nameof(Calls))]
        public bool IsRedirectButtonVisible => Calls?.Count == 1;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsRedirectButtonEnabled
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                // Same exclusions as consultation, except that Signaling does not disable
                // redirect.
                return SelectedCall.State != MonoState.Accepting &&
                       SelectedCall.State != MonoState.Dialing &&
                       SelectedCall.State != MonoState.Busy &&
                       SelectedCall.State != MonoState.Repair &&
                       SelectedCall.State != MonoState.Disconnecting;
            }
        }

        [DependsOn(nameof(Calls))]
        public bool IsToggleButtonVisible => Calls?.Count > 1;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsToggleButtonEnabled
        {
            get
            {
                // Swap needs exactly one connected call with every other call on hold. Example:
                // three calls, one Connected and two OnHold, gives 1 and 2 == 3 - 1, so true; if
                // one held call is Dialing instead, 1 != 2 and the result is false.
                if (Calls?.Count > 1)
                {
                    int connectedStateCounter = 0;
                    int holdStateCounter = 0;
                    foreach (var call in Calls)
                    {
                        if (call.State == MonoState.Connected)
                            connectedStateCounter++;
                        else if (call.State == MonoState.OnHold)
                            holdStateCounter++;
                    }
                    if (connectedStateCounter == 1 && holdStateCounter == Calls.Count - connectedStateCounter)
                        return true;
                 }
                return false;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsMuteButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                // Mute and loudspeaker stay usable in every state except Disconnecting.
                return SelectedCall.State != MonoState.Disconnecting;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.State))]
        public bool IsLoudspeakerButtonActive
        {
            get
            {
                if (SelectedCall == null)
                    return false;

                return SelectedCall.State != MonoState.Disconnecting;
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsStarted))]
        public bool IsAnyCallStarted => Calls.Any(x => x.IsStarted);

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsEnded))]
        public bool IsAllCallsEnded
        {
            get
            {
                var copy = Calls;
                // An empty list counts as all calls ended.
                return copy == null || !copy.Any(x => !x.IsEnded);
            }
        }

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.SpentTime))]
        public string TotalSpentTime
        {
            get
            {
                if (Calls.Any())
                {
                    // Shows the longest call's duration. Example: 1:02:03 is shown as 01:02:03,
                    // and 0:04:05 as 04:05.
                    var max = Calls.Max(x => x.DurationTime);
                    if (max.Hours > 0)
                        return max.ToString(@"hh\:mm\:ss");

                    return max.ToString(@"mm\:ss");
                }

                return string.Empty;
            }
        }

        public bool IsDialPadVisible => true;

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.Description))]
        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.IsEnded))]
        [DependsOn(nameof(TotalSpentTime))]
        public string Header => SelectedCall?.Description ?? (SelectedCall?.IsEnded == true ? string.Empty : TotalSpentTime);

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.Partner))]
        [DependsOn(nameof(HasMultipleCalls))]
        public string HeaderSecondLine => GetHeaderSecondLine();

        [DependsOn(nameof(SelectedCall), nameof(ICallViewModel.DtmfTones))]
        public string DtmfTones => SelectedCall?.DtmfTones ?? string.Empty;

        public string ErrorMessageTitle
        {
            get => _errorMessageTitle;
            set => Set(ref _errorMessageTitle, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(ref _errorMessage, value);
        }

        public bool HasMultipleCalls => Calls?.Count > 1;

        public bool HasOneCall => Calls?.Count == 1;

        private bool _isRendered;
        public bool IsRendered
        {
            get => _isRendered;
            set => Set(ref _isRendered, value);
        }

        public void ToggleMute()
        {
            // Asks the service to set the opposite of the selected call's mute state and stores
            // what the service returns.
            IsMuted = _dependencyResolver.CallService.SetMute(!IsMuted);
        }

        public void SwapToCall(Guid callId)
        {
            _dependencyResolver.LogSoftphone.Info2($"Swap to call '{callId}'");
            _dependencyResolver.CallService.SwapHold(callId);
        }

        public void SwapHold()
        {
            _dependencyResolver.CallService.SwapHold();
        }

        public void ConsultationTransfer()
        {
            _dependencyResolver.CallService.ConsultationTransfer();
        }

        private string GetHeaderSecondLine()
        {
            // With exactly one call the partner is shown; with none or several, the inquiry label
            // text.
            if (Calls.Count == 1)
                return SelectedCall?.Partner;

            return Texts.ViewSoftphone_InquiryLabelText;
        }

        // Attach to softphone events
        private void AttachSoftPhoneEvents()
        {
            // Each handler added here is removed in DetachSoftphonEvents, which mirrors this list.
            _dependencyResolver.CallService.OnNewMessageInfo += CallServiceOnNewMessageInfo;
            _dependencyResolver.CallService.OnRemovedMessageInfo += CallServiceOnRemoveMessageInfo;
            _dependencyResolver.ServerCommunication.EventHub.HubConnectionChangedEvent += EventHub_HubConnectionChangedEvent;
            _dependencyResolver.CallService.CallCollectionChanged += CallService_CallCollectionChanged;
            // Selection is taken from the service, never chosen here.
            _dependencyResolver.CallService.SelectedCallChanged += AssignSelectedCallId;
            _dependencyResolver.CallService.StateChanged += CallService_StateChanged;
            _dependencyResolver.CallService.CallEnded += CallService_CallEnded;
            _dependencyResolver.CallService.CallStateChanged += CallService_CallStateChanged;
        }

        /// <summary>
        /// Any call's state change can enable or disable the swap, which reads all calls.
        /// </summary>
        private void CallService_CallStateChanged() => MainThread.BeginInvokeOnMainThread(() => RaisePropertyChanged(nameof(IsToggleButtonEnabled)));

        private void CallService_CallEnded(CallEventArgs obj)
        {
            CheckActiveCalls();
        }

        private void CallService_StateChanged()
        {
            CheckActiveCalls();
        }

        private void CheckActiveCalls()
        {
            // Raised on every service state change and ended call, before the idle check.
            RaisePropertyChanged(nameof(IsAllCallsEnded));
            //Breaking MVVM principal to avoid a lot of excessive code
            //Special case when we have just removed old calls, but new came in already
            //In this case we mustn't clear messages
            if (_idleSoftphoneStates.Contains(_dependencyResolver.CallService.CurrentState) || _dependencyResolver.CallService.HasCalls == false)
            {
                // Passing Empty excludes no mapped sound, so every message sound stops before the
                // banner is cleared.
                StopAllMessageSounds(MessageCode.Empty);

                ClearMessage();
            }
        }

        private void DetachSoftphonEvents()
        {
            _dependencyResolver.LogSoftphone.Info2("");
            _dependencyResolver.CallService.OnNewMessageInfo -= CallServiceOnNewMessageInfo;
            _dependencyResolver.CallService.OnRemovedMessageInfo -= CallServiceOnRemoveMessageInfo;
            _dependencyResolver.ServerCommunication.EventHub.HubConnectionChangedEvent -= EventHub_HubConnectionChangedEvent;
            _dependencyResolver.CallService.CallCollectionChanged -= CallService_CallCollectionChanged;
            _dependencyResolver.CallService.SelectedCallChanged -= AssignSelectedCallId;
            _dependencyResolver.CallService.StateChanged -= CallService_StateChanged;
            _dependencyResolver.CallService.CallEnded -= CallService_CallEnded;
            _dependencyResolver.CallService.CallStateChanged -= CallService_CallStateChanged;
        }

        private void EventHub_HubConnectionChangedEvent(bool isConnected, HubConnectionChangeReason reason, Exception error)
        {
            // Losing and regaining the hub share one code: a disconnect adds
            // AppServiceDisconnected and a reconnect removes it.
            if (isConnected)
                CallServiceOnRemoveMessageInfo(MessageCode.AppServiceDisconnected);
            else
                CallServiceOnNewMessageInfo(MessageCode.AppServiceDisconnected);
        }

        private void CallServiceOnNewMessageInfo(MessageCode messageCode)
        {
            try
            {
                // Example: with A active, adding B gives A|B; adding A again leaves the set equal
                // and UpdateMessageCode returns early.
                var codes = _messageCodes | messageCode;
                UpdateMessageCode(codes);
            }
            catch (Exception e)
            {
                // Any exception is logged and not passed back to the raiser of the event.
                _dependencyResolver.LogSoftphone.Error2(e);
            }
        }

        private void CallServiceOnRemoveMessageInfo(MessageCode messageCode)
        {
            try
            {
                // The sound stops even when the resulting set turns out unchanged.
                StopSoundOfMessage(messageCode);

                // Example: A|B minus B gives A; removing a code that is not set leaves the set
                // unchanged.
                var newMessageCodes = _messageCodes & ~messageCode;
                UpdateMessageCode(newMessageCodes);
            }
            catch (Exception e)
            {
                _dependencyResolver.LogSoftphone.Error2(e);
            }
        }

        private MessageCode GetMostImportantErrorCode(MessageCode messageCodes)
        {
            var result = MessageCode.Empty;
            // Only App-source codes at Warning or above can be picked; a higher level replaces the
            // current pick, and so does an equal one, so among ties the last flag enumerated wins.
            // If none qualifies, Empty is returned.
            var resultLevel = MessageLevel.Warning; //You have to be more important

             foreach (MessageCode code in messageCodes.GetFlags())
             {
                var (_, _, level, source) = MessageTexts.MESSAGES[code];
                if (source != MessageSource.App || level < resultLevel) continue;

                result = code;
                resultLevel = level;
            }

            return result;
        }

        private void UpdateMessageCode(MessageCode codes)
        {
            lock (_lock)
            {
                // An unchanged set returns early, so the banner is not rewritten and no sound is
                // restarted.
                if (codes == _messageCodes)
                {
                    return;
                }

                _messageCodes = codes;
                // An empty set clears the banner and every message sound.
                if (_messageCodes == MessageCode.Empty)
                {
                    ClearMessage();
                    return;
                }

                var code = GetMostImportantErrorCode(_messageCodes);
                // Only title and message are used; the banner shows one message even when several
                // codes are set.
                var(title, message, _, _) = MessageTexts.MESSAGES[code];
                SetMessage(code, message, title);
            }

        }

        private void SetMessage(MessageCode messageCode, string message, string title)
        {
            ErrorMessage = message;
            ErrorMessageTitle = title;

            // The sound plays only while the service has calls; the text is set either way.
            if (_dependencyResolver.CallService.HasCalls)
            {
                PlaySoundOfMessage(messageCode);
            }
        }

        private void ClearMessage()
        {
            // Also empties the flag set, so after CheckActiveCalls clears the banner, later
            // messages start from an empty set.
            _messageCodes = MessageCode.Empty;
            ErrorMessage = string.Empty;
            ErrorMessageTitle = string.Empty;
            StopAllMessageSounds();
        }

        public override void Dispose()
        {
            DetachSoftphonEvents();
            // Calls is changed only on the main thread, as in CallService_CallCollectionChanged; a
            // change posted there before the detach runs first.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var call in Calls)
                {
                    call.Dispose();
                }
                Calls.Clear();
            });

            base.Dispose();
        }

        public SoftphoneViewModel Copy()
        {
            // The new instance loads calls and subscribes on its own; only the mute flag and the
            // active message codes are carried over.
            var res = new SoftphoneViewModel(_dependencyResolver)
            {
                IsMuted = this.IsMuted,
            };

            // Replays the active codes into the copy's empty set, which sets its banner and, when
            // calls exist, its sound.
            res.CallServiceOnNewMessageInfo(_messageCodes);

            return res;
        }
    }
}
