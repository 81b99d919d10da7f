using System;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.ViewModels;
using SoldeTor.Utility;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// Softphone Call
    /// </summary>
    public class Call : NotifyPropertyChangedBase, ICall
    {
        /// <summary>
        /// Empty Call Object
        /// </summary>
        public static ICall Empty = new Call(null, null, Guid.Empty, false, String.Empty, String.Empty, default(CallCapability));

        static Call()
        {
            // Seeds the short-id counter with the seconds elapsed since the start of the current
            // year, so short ids from separate app runs rarely collide. At 10:00 on 2 January the
            // seed is 122400, and the first call gets 122401.
            s_idShort = (long) (DateTime.Now - DateTime.Today.AddDays(1 - DateTime.Today.DayOfYear)).TotalSeconds;
        }

        #region Fields

        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; }

        // ReSharper disable once InheritdocConsiderUsage
        /// <inheritdoc />
        public bool IsInbound
        {
            // Set raises change notifications, so IsOutbound (which depends on IsInbound) is
            // refreshed as well.
            get => _isInbound;
            private set => Set(ref _isInbound, value);
        }

        public virtual bool EarlyMediaEnabled { set; get; }
        public virtual bool ShouldDetectSound { set; get; }

        // ReSharper disable once InheritdocConsiderUsage
        /// <inheritdoc />
        [DependsOn(nameof(IsInbound))]
        public bool IsOutbound => !IsInbound;


        /// <summary>
        /// Gets or sets whether the call was answered remotely by user from another his/her device 
        /// </summary>
        public bool AnsweredOnAnotherDevice
        {
            get => _answeredOnAnotherDevice;
            set
            {
                // Repeated identical assignments return early, so the info or warning below is
                // logged only when the value actually changes.
                if (_answeredOnAnotherDevice == value)
                {
                    return;
                }
                if (value)
                {
                    LogSoftphone.Instance.Info($"The call {Id} is answered on a different device");
                }
                else
                {
                    LogSoftphone.Instance.Warn($"The call {Id} WAS answered on a different device, but now it IS NOT. This situation should not happen!");
                }
                // The value is stored even when it changes from true back to false; the warning is
                // only logged.
                Set(ref _answeredOnAnotherDevice, value);
            }
        }

        /// <summary>
        /// INCOMINGSTATE  FIELD
        /// </summary>
        public CallIncomingState IncomingState
        {
            get => _incomingState;
            set
            {
                LogSoftphone.Instance.Info($"setting IncomingState of call {Id} to {value}");
                Set(ref _incomingState, value);
            }
        }

        /// <summary>
        /// ISSTARTED FIELD
        /// </summary>
        public bool IsStarted
        {
            get => _isStarted;
            private set
            {
                // The start time is taken only when IsStarted actually changes to true. Setting it
                // to true again keeps the original start, so the measured duration is not reset.
                if (Set(ref _isStarted, value) && value)
                    _callStartedTime = DateTime.Now;
            }
        }

        /// <summary>
        /// IsOnHold FIELD
        /// </summary>
        [DependsOn(nameof(State))]
        public bool IsOnHold => State == MonoState.OnHold;

        /// <summary>
        /// Bitmask flags that indicate the capabilities of the call (as defined by the server)
        /// </summary>
        public CallCapability Capabilities
        {
            get => _capabilities;
            set
            {
                LogSoftphone.Instance.Info($"setting CallCapabilities of call {Id} to {value}");
                Set(ref _capabilities, value);
            }
        }

        /// <summary>
        /// ISENDED FIELD
        /// </summary>
        [DependsOn(nameof(State))]
        public bool IsEnded => State == MonoState.Idle;

        /// <summary>
        /// Информация об аббонентах, которые контактируют с нами на звонке в данный момент
        /// </summary>
        public ICallPartner Partner { get; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Id:{0}, IsInbound:{1}, WebRTCState:{2}, Partner:{3}",
                                 Id,
                                 IsInbound,
                                 WebRTCState,
                                 Partner);
        }

        /// <summary>
        /// Abbreviated id of the call
        /// </summary>
        public long ShortId => _idShort;
        private readonly long _idShort;

        private static long s_idShort;

        private bool _isMuted;
        private DateTime _callStartedTime = DateTime.Now;

        /// <summary>
        /// Инициализация
        /// </summary>
        protected Call(CallService service, IDependencyContainer dependencyResolver, Guid id, bool isInbound, string number, string partner, CallCapability capabilities)
        {
            LogSoftphone.Instance.Info($"CallId:{id}");
            // Interlocked keeps short ids unique when calls are created on several threads. The
            // static Empty call also takes one id during type initialisation.
            _idShort = Interlocked.Increment(ref s_idShort);
            Service = service;
            Id = id;
            // Runs before IncomingState and State are set, so these are only assigned once the
            // direction is fixed.
            IsInbound = isInbound;
            _webRtcState = WebRTCState.Idle;
            // Inbound calls start waiting for user reaction (Signaling). Outbound calls count as
            // already accepted, which makes IsReadyForAccepting false for them.
            IncomingState = isInbound ? CallIncomingState.Signaling : CallIncomingState.Accepted;
            Partner = new CallPartner(number, partner);
            // A change in the partner's content or contact id is raised as a change of Partner
            // itself, so bindings to Partner refresh.
            Partner.ContentChanged += (a, b) => RaisePropertyChanged(nameof(Partner));
            Partner.ContactIdChanged += (a, b) => RaisePropertyChanged(nameof(Partner));
            // Assigning Empty here makes IsEnded false from the start, assuming Empty is not Idle.
            // CheckState cannot mark the call as started from this transition.
            State = MonoState.Empty;
            Capabilities = capabilities;
            DependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// LASTMONOSTATE Readonly Object
        /// </summary>
        public virtual MonoState State
        {
            get => _monoState;
            set
            {
                var previousState = _monoState;
                // Logging and CheckState run only on a real change. Reassigning the same state
                // never restarts the duration.
                if (Set(ref _monoState, value))
                {
                    LogSoftphone.Instance.Info($"CallId:{Id} _state:{previousState} -> value:{_monoState}");
                    CheckState(previousState, _monoState);
                }
            }
        }

        private void CheckState(MonoState preState, MonoState newState)
        {
            // Reaching Connected starts the duration clock, also when the call was connected
            // before it had shown Dialing (a quick answer). Returning to Connected from OnHold or
            // Repair leaves the original start time in place.
            if (newState == MonoState.Connected)
            {
                IsStarted = true;
            }
        }

        /// <summary>
        /// _webRtcState
        /// </summary>
        public WebRTCState WebRTCState
        {
            get => _webRtcState;
            set
            {
                LogSoftphone.Instance.Info($"CallId:{Id} _webrtcstate:{_webRtcState} -> value:{value}");
                // The service is notified even when the value did not change. Service is null for
                // the Empty call.
                Set(ref _webRtcState, value);                
                Service?.OnWebRTCStateChanged(this);
            }
        }

        /// <summary>
        /// SENTDTMFTONES
        /// </summary>
        public string SentDtmfTones
        {
            get => _sentDtmfTones;
            set
            {
                LogSoftphone.Instance.Info($"CallId:{Id} _sentDtmfTones:{_sentDtmfTones} -> value:{value}");
                Set(ref _sentDtmfTones, value);
            }
        }

        /// <summary>
        /// AUDIOSTREAMSTATE
        /// </summary>
        public CallStreamState AudioStreamState
        {
            get => _audioStreamState;
            protected set
            {
                LogSoftphone.Instance.Info($"CallId:{Id} _audioStreamState:{_audioStreamState} -> value:{value}");

                // The service is notified on every assignment, even a repeated one.
                Set(ref _audioStreamState, value);
                Service?.OnAudioStreamStateChanged(this);
            }
        }

        /// <summary>
        /// IsStreamInTerminalState
        /// </summary>
        public bool IsStreamInTerminalState => AudioStreamState == CallStreamState.Failed ||
                                               AudioStreamState == CallStreamState.Closed;

        /// <summary>
        /// ICECONNECTIONSTATE Field
        /// </summary>
        public IceConnectionState IceConnectionState
        {
            get => _iceConnectionState;
            protected set
            {
                LogSoftphone.Instance.Info($"CallId:{Id} {nameof(_iceConnectionState)}:{_iceConnectionState} -> value:{value}");
                Set(ref _iceConnectionState, value);
                // The service is notified on every assignment, even a repeated one.
                Service?.OnCallConnectionStateChanged(this);
            }
        }

        /// <summary>
        /// ISMUTED
        /// </summary>
        public bool IsMuted
        {
            get => _isMuted;
            set => Set(ref _isMuted, value);
        }

        /// <summary>
        /// IsAnonimous
        /// </summary>
        public bool IsAnonimous => Partner?.IsEmpty ?? true;

        #endregion


        #region Methods

        /// <summary>
        /// Releases all call media (video devices)
        /// </summary>
        public virtual Task DisconnectMediaAsync() => Task.CompletedTask;

        /// <summary>
        /// Reset call media (remember state and disconnect, restore state and reconnect)
        /// </summary>
        public virtual Task ResetMediaAsync() => Task.CompletedTask;

        /// <summary>
        /// Disconnect Call
        /// </summary>
        public virtual void Disconnect()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} State:{State}");
            // Service is not null-checked here, so calling this on Empty throws.
            Service.TryToDisconnecting(Id);
        }

        /// <summary>
        /// Accept Call
        /// </summary>
        public virtual void Accept()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} State:{State}");
            // A mismatch is only logged. The call is still marked Accepted and passed to the
            // service.
            if (IncomingState != CallIncomingState.Signaling)
            {
                LogSoftphone.Instance.Warn($"CallId:{Id} Active call state should be Signaling, but it is {IncomingState}");
            }

            IncomingState = CallIncomingState.Accepted;
            Service.TryToAcceptCall(this);
        }

        /// <summary>
        /// Rejects Call
        /// </summary>
        public virtual void Reject()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} State:{State}");
            Service.Reject(Id);
        }

        /// <summary>
        /// Toggles call hold state
        /// </summary>
        public virtual void ToggleHoldState()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} State:{State}");
            // Any state other than Connected or OnHold does nothing, which includes the
            // transitional Holding and Unholding states.
            if (State == MonoState.Connected)
            {
                Service.Hold(Id);
            }
            else if (State == MonoState.OnHold)
            {
                Service.Unhold(Id);
            }
        }

        /// <summary>
        /// Sets Mute
        /// </summary>
        /// <param name="isMute">isMute</param>
        /// <returns>bool</returns>
        public virtual bool SetMute(bool isMute)
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
            // The base class never applies the mute and always reports false. Derived calls are
            // expected to override this.
            return false;
        }

        /// <summary>
        /// Occurs at the start of an outbound call, before <see cref="HandleInitOutboundAsync"/>
        /// </summary>
        /// <returns> Outgoing SDP of this call </returns>
        public virtual Task<string> OnInitOutboundAsync()
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
            if (IsInbound)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} switch from inbound to outbound (assisted dialing)");
                // An inbound call turns outbound when it is used to start an outbound leg.
                // IsOutbound follows through DependsOn.
                IsInbound = false;
            }

            return Task.FromResult(String.Empty);
        }

        /// <summary>
        /// Occurs at the start of an inbound early media call, before <see cref="HandleInitInboundAsync"/>
        /// </summary>
        /// <param name="outgoingSdp"> Outgoing SDP of this call </param>
        /// <returns> Outgoing SDP of this call </returns>
        public virtual Task<string> OnInitInboundAsync(string outgoingSdp)
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
            return Task.FromResult(String.Empty);
        }

        /// <summary>
        /// Notification that an early SDP may be sent for an incoming call
        /// </summary>
        /// <param name="outgoingSdp">Early SDP to send</param>
        public virtual Task OnEarlySdpForIncomingCallAsync(string outgoingSdp)
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Occurs when <see cref="ICall.SetIncomingSdpAsync"/> is successfully completed.
        /// </summary>
        public virtual Task OnReceiveSdpAsync(string sdp)
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends DTMF tones
        /// </summary>
        /// <param name="toneString">toneString to send</param>
        public virtual void SendDtmfTones(string toneString)
        {
            LogSoftphone.Instance.Info($"CallId:{Id}");
        }

        #endregion

        /// <summary>
        /// call ended
        /// </summary>
        public void CallEnded()
        {
            // Clears only the started flag. GetTimePassed then returns zero, while the stored
            // start time is kept.
            IsStarted = false;
        }

        /// <summary>
        /// Elapsed time
        /// </summary>
        public TimeSpan GetTimePassed()
        {
            // A call that never reached Connected reports zero, not the time since it was
            // constructed.
            return IsStarted 
                       ? DateTime.Now - _callStartedTime
                       : TimeSpan.Zero;
        }

        /// <summary>
        /// IsReadyForDisconnectingCallState
        /// </summary>
        public bool IsReadyForDisconnectingCallState()
        {
            switch (State)
            {
                case MonoState.Accepting:
                case MonoState.Connected:
                case MonoState.Repair:
                case MonoState.Dialing:
                case MonoState.Busy:
                case MonoState.Error:
                    return true;
                default:
                    // Other states, such as Signaling, only qualify once the user has accepted the
                    // incoming call.
                    return IncomingState == CallIncomingState.Accepted;
            }
        }

        /// <summary>
        /// IsInProcessingCallState
        /// </summary>
        public bool IsInProcessingCallState()
        {
            switch (State)
            {
                case MonoState.Accepting:
                case MonoState.Rejecting:
                case MonoState.Connected:
                case MonoState.Holding:
                case MonoState.Unholding:
                case MonoState.OnHold:
                case MonoState.Error:
                case MonoState.Disconnecting:
                case MonoState.Repair:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// IsInClosingCallState
        /// </summary>
        public bool IsInClosingCallState()
        {
            return State == MonoState.Rejecting || 
                   State == MonoState.Disconnecting;
        }

        /// <summary>
        /// IsInActiveState
        /// </summary>
        public bool IsInActiveCallProcessingState()
        {
            switch (State)
            {
                case MonoState.Connected:
                case MonoState.Holding:
                case MonoState.OnHold:
                case MonoState.Unholding:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// IsIceConnectionBroken
        /// </summary>
        public bool IsIceConnectionBroken()
        {
            return IceConnectionState == IceConnectionState.Disconnected ||
                   IceConnectionState == IceConnectionState.Failed;
        }

        /// <summary>
        /// IsInReadyForUserReactoinState
        /// </summary>
        public bool IsInReadyForUserReactionState()
        {
            return State == MonoState.Signaling ||
                   IsReadyForDisconnectingCallState();
        }

        /// <summary>
        /// IsReadyForAccepting
        /// </summary>
        public bool IsReadyForAccepting()
        {
            // Only an inbound call that has not been accepted yet qualifies, and only while it is
            // in an early state. Empty is allowed because a new call starts there.
            return IsInbound
                && (State == MonoState.Signaling
                    || State == MonoState.Initiating
                    || State == MonoState.Empty)
                && IncomingState != CallIncomingState.Accepted;
        }

        /// <summary>
        /// IsReadyForRejecting
        /// </summary>
        public bool IsReadyForRejecting()
        {
            // Rejecting is allowed in exactly the same situations as accepting.
            return IsReadyForAccepting();
        }

        /// <summary>
        /// IsReadyForUnholding
        /// </summary>
        public bool IsReadyForUnholding()
        {
            return State == MonoState.OnHold;
        }

        /// <summary>
        /// IsReadyForHolding
        /// </summary>
        public bool IsReadyForHolding()
        {
            return State == MonoState.Connected;
        }

        /// <summary>
        /// called, when this call was held
        /// </summary>
        public virtual Task OnHeld() => Task.CompletedTask;

        /// <summary>
        /// called, when this call was unheld
        /// </summary>
        public virtual Task OnUnheld() => Task.CompletedTask;

        ///<summary>
        /// Service
        ///</summary>
        protected readonly CallService Service;

        /// <summary>
        /// DependencyResolver
        /// </summary>
        protected readonly IDependencyContainer DependencyResolver;
        private string _sentDtmfTones;
        private MonoState _monoState;
        private WebRTCState _webRtcState;
        private CallCapability _capabilities;
        private IceConnectionState _iceConnectionState;
        private CallStreamState _audioStreamState;
        private CallIncomingState _incomingState;
        private bool _isStarted;
        private bool _isInbound;
        private bool _answeredOnAnotherDevice;
    }
}
