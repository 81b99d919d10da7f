/*
 * Keeps a SignalR connection to the client API's softphone hub alive and turns its server messages
 * into the application's own events. StartAsync hands off to TryStartingAsync, which, under a
 * one-slot semaphore, tears down any current connection, builds and starts a new one, registers
 * the device id, arms the ping and keep-alive timers and re-attaches the event groups that were
 * attached before. A ping timer counts unanswered pings in _missingPongs and HandlePong resets
 * that count; once too many go missing, Ping marks the hub disconnected and forces a restart.
 * Incoming hub messages are filtered by user and device id, converted to softphone models and
 * re-raised as .NET events. StopAndClean sets the stopped flag, which makes TryStartingAsync
 * return at once until StartAsync is called again.
 */
namespace SoldeTor.Utility.Hub
{
    #region using

    using CALBEREL.SoldeTor.Logging;

    using Microsoft.AspNetCore.SignalR.Client;

    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using SoldeTor.Environment.Core.Environment.Contracts;
    using SoldeTor.Utility.ClientApiDtos;
    using SoldeTor.Utility.Server;
    using SoldeTor.Utility.Server.EventHub.V2.Events;
    using SoldeTor.Utility.Server.Models;

    using CallPartnerChangedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.CallPartnerChangedEvent;
    using CallStateChangedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.CallStateChangedEvent;
    using EarlySdpReceivedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.EarlySdpReceivedEvent;
    using MediaConnectionCancelledEvent = SoldeTor.Utility.Server.EventHub.V2.Events.MediaConnectionCancelledEvent;
    using PresenceChangedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.PresenceChangedEvent;
    using SdpReceivedEvent = SoldeTor.Utility.Server.EventHub.V2.Events.SdpReceivedEvent;
    #endregion

    /// <summary>
    /// One instance serves the single device id given at construction; the user id is read from the
    /// communication context each time an event is filtered.
    /// </summary>
    public class EventHub : IEventHub
    {
        #region Constants

        /// <summary>
        /// Hub method names the server invokes on this client; each is used both to register a
        /// handler with On and to remove it with Remove, so both uses and the server's names must
        /// stay identical.
        /// </summary>
        private const string ACTIVE_DEVICE_CHANGED_METHOD_NAME = "ActiveDeviceChanged";
        private const string PRESENCE_CHANGED_METHOD_NAME = "PresenceChanged";
        private const string TELEPHONY_SERVICE_STATE_CHANGED_METHOD_NAME = "TelephonyServiceStateChanged";
        private const string PING_METHOD_NAME = "Ping";
        private const string PONG_METHOD_NAME = "Pong";
        private const string SOFTPHONE_STATE_CHANGED_METHOD_NAME = "SoftphoneStateChanged";
        private const string CALL_STATE_CHANGED_METHOD_NAME = "CallStateChanged";
        private const string EARLY_SDP_RECEIVED_METHOD_NAME = "EarlySdpReceived";
        private const string SDP_RECEIVED_METHOD_NAME = "SdpReceived";
        private const string CALL_PARTNER_CHANGED_METHOD_NAME = "CallPartnerChanged";

        private const string OUTBOUND_CALL_CREATED_METHOD_NAME = "NewCallCreated";
        private const string OUTBOUND_CALL_FAILED_METHOD_NAME = "NewCallFailed";
        private const string OUTBOUND_CALL_INITIALIZED_METHOD_NAME = "OutgoingCallInitialized";
        private const string INBOUND_CALL_INITIALIZED_METHOD_NAME = "IncomingCallInitialized";
        private const string MEDIA_CONNECTION_CANCELLED_METHOD_NAME = "MediaConnectionCancelled";
        /// <summary>
        /// Unlike the names above, this is a server method that the client calls through SendAsync,
        /// passing the device id.
        /// </summary>
        private const string ADD_SESSIONID_METHOD_NAME = "AddConnectionToSessionGuidGroup";

        #region Event Handling

        public event Action<WebClientApi.Dto.Telephony.Events.SoftphoneStateChangedEventDto> SoftphoneStateChangedEvent;

        public event Action<EarlySdpReceivedEvent> EarlySdpReceivedEvent;

        public event Action<OutboundCallCreatedEvent> OutboundCallCreatedEvent;

        public event Action<OutboundCallFailedEvent> OutboundCallFailedEvent;

        public event Action<CallStateChangedEvent> CallStateEvent;

        public event Action<OutboundCallInitializedEvent> InitOutboundEvent;

        public event Action<InboundCallInitializedEvent> InitInboundEvent;

        public event Action<MediaConnectionCancelledEvent> MediaConnectionCancelledEvent;

        public event Action<WebClientApi.Dto.Configuration.Events.ConfigSectionChangedEventDto> ConfigSectionChangedEvent;

        public event Action<SdpReceivedEvent> ReceiveSdpEvent;

        public event Action<CallPartnerChangedEvent> CallPartnerChangedEvent;

        /// <summary>
        /// Raised by SetConnectionState only when the connected flag actually flips, with the
        /// reason and, for network errors, the innermost exception.
        /// </summary>
        public event Action<bool, HubConnectionChangeReason, Exception> HubConnectionChangedEvent;

        /// <summary>
        /// Raised before every restart in TryStartingAsync and whenever the hub reports Closed or
        /// Reconnecting.
        /// </summary>
        public event Action<Exception> HubReconnectingEvent;

        /// <summary>
        /// Raised with the event guid of a server Ping addressed to this user and this device.
        /// </summary>
        public event Action<Guid> HubReceivedPingEvent;

        public event Action ActiveDeviceChangedEvent;

        public event Action<PresenceChangedEvent> PresenceChangedEvent;

        public event Action TelephonyServiceStateChanged;

        #endregion

        #region Timeout and PingRates

        /// <summary>
        /// FastPing and SlowPing copy these into HubConnection.ServerTimeout; the slow value is
        /// also the default set in CreateHub and the freshness limit used by IsAlive.
        /// </summary>
        readonly TimeSpan _fastServerTimeout = TimeSpan.FromSeconds(8);

        readonly TimeSpan _slowServerTimeout = TimeSpan.FromSeconds(12);

        /// <summary>
        /// Ping timer periods, after a first tick at 1 s. Each tick counts one missing pong before
        /// pinging, so a silent server causes a reconnect on the third slow tick (1 s, 6 s, 11 s)
        /// or on the second fast tick (1 s, 4 s).
        /// </summary>
        readonly TimeSpan _fastPingRate = TimeSpan.FromSeconds(3);

        readonly TimeSpan _slowPingRate = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Keep-alive period in milliseconds; the first call happens one second after the hub start
        /// begins.
        /// </summary>
        readonly int _keepSoftphoneAliveRate = 30000;

        #endregion

        #endregion

        #region Private Fields

        private readonly ILogWithLevel _log;
        protected readonly IServerCommunicationManagement _context;
        /// <summary>
        /// Lets only one TryStartingAsync run at a time, so ping ticks and explicit starts arriving
        /// together cannot build two connections.
        /// </summary>
        private readonly SemaphoreSlim _reconnectSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards AttachEvents and DetachEvents and, through them, _hubEventsType.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Serialises changes to the ping timer's schedule.
        /// </summary>
        private readonly object _pingTimerLock = new object();
        private IHttpClientHandlerFactory _clientFactory;
        /// <summary>
        /// Incremented by each ping tick and zeroed by a pong, a successful start or a restart;
        /// ShouldDoAReconnect compares it with the limit.
        /// </summary>
        private int _missingPongs;
        /// <summary>
        /// Time of the last pong or successful start, read by IsAlive.
        /// </summary>
        private DateTime _lastPongTimestamp = DateTime.UtcNow;
        private Timer _pingTimer;
        private Timer _keepSoftphoneAliveTimer;
        private HubConnection _hub;
        private string _webServiceUrl;
        /// <summary>
        /// Flags of the handler groups currently registered on the hub; TryStartingAsync saves it
        /// before Stop clears it, so the same groups are attached again to the new connection.
        /// </summary>
        private HubEventsType _hubEventsType = HubEventsType.None;
        /// <summary>
        /// Chosen ping mode, kept so that a restarted hub resumes the same rate.
        /// </summary>
        private bool _isFastPing;
        private Guid _deviceId;
        private bool _isHubConnected;
        /// <summary>
        /// Starts true, so nothing restarts the hub before StartAsync has been called; StopAndClean
        /// sets it back.
        /// </summary>
        private bool isStopped = true;

        public bool IsHubConnected => this._isHubConnected;

        /// <summary>
        /// True only while connected and while the last pong, or the start itself, is no older than
        /// the slow server timeout of 12 s; a pong 10 s ago counts, one 13 s ago does not.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return this._isHubConnected 
                       && (DateTime.UtcNow - this._lastPongTimestamp) <= this._slowServerTimeout;
            }
        }

        /// <summary>
        /// Reports Disconnected whenever no hub object exists, for example after a Stop that
        /// disposed it.
        /// </summary>
        public HubConnectionState ConnectionState => this._hub?.State ?? HubConnectionState.Disconnected;

        #endregion

        #region Construction

        public EventHub(IServerCommunicationManagement context, Guid deviceId, ILogWithLevel log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            this._deviceId = deviceId;
        }

        /// <summary>
        /// Raises HubConnectionChangedEvent only on a real change, so repeated reports of the same
        /// state, such as Reconnecting followed by Closed, give a single notification.
        /// </summary>
        private void SetConnectionState(bool newValue, HubConnectionChangeReason reason = HubConnectionChangeReason.None, 
            Exception error = null)
        {
            if (this._isHubConnected == newValue)
            {
                return;
            }

            this._log.Info($"Hub connection changed:{newValue}, connectionId:{this._hub?.ConnectionId}, reason:{reason}");

            this._isHubConnected = newValue;
            this.HubConnectionChangedEvent?.Invoke(this._isHubConnected, reason, error);
        }

        #endregion

        #region StartHub

        /// <summary>
        /// Stores the URL and the handler factory for later restarts and clears the stopped flag
        /// before asking TryStartingAsync to connect; with forceToReStart false, a hub that is
        /// already connected is left as it is.
        /// </summary>
        public Task StartAsync(string webServiceUrl, IHttpClientHandlerFactory clientFactory, bool forceToReStart = false)
        {
            isStopped = false;
            if (_webServiceUrl!=webServiceUrl)
            {
                this._log.Info("Set ClientApi Url:"+webServiceUrl);
                this._webServiceUrl = webServiceUrl;
            }

            if (clientFactory == null)
            {
                throw new ArgumentNullException(nameof(clientFactory));
            }

            this._clientFactory = clientFactory;
            return TryStartingAsync(forceToReStart);
        }

        /// <summary>
        /// Restarts with the values from the last call of the other overload; before any such call
        /// the stored factory is null and the call throws ArgumentNullException.
        /// </summary>
        public Task StartAsync(bool forceToReStart= false)
        {
            return StartAsync(this._webServiceUrl, this._clientFactory, forceToReStart);
        }
       
        /// <summary>
        /// Builds the hub when missing, starts it and arms the timers, returning at once if already
        /// connected. Start failures are only logged and leave the state disconnected.
        /// </summary>
        private async Task StartHubExAsync()
        {
            this._log.Info("");
            if (this.IsHubConnected)
            {
                return;
            }
            try
            {
                if (this._hub == null)
                {
                    this.CreateHub();
                }

                this._log.Info("Starting Hub");

                // Disposes any older ping timer before a new one replaces the field.
                this.StopPing();
                // Created disabled, with due time and period -1; FastPing or SlowPing below gives
                // it its schedule. Each tick counts a missing pong before pinging, and HandlePong
                // undoes that when the answer arrives.
                this._pingTimer = new Timer(
                    async a =>
                    {
                        this._missingPongs++;
                        await this.Ping();
                    },
                    null,
                    -1,
                    -1);

                // This timer runs whatever the ping mode is, and it runs even if the start below
                // fails.
                this._keepSoftphoneAliveTimer = new Timer(
                    async (a) =>
                    {
                        await this.PingForKeepSoftphoneAlive();
                    },
                    null,
                    1000,
                    _keepSoftphoneAliveRate);

                // The session registration, the counter reset and the connected flag follow only a
                // successful start; if StartAsync throws, the catch below skips them.
                await this._hub.StartAsync();
                await RegisterSessionId();
                this._missingPongs = 0;
                this._lastPongTimestamp = DateTime.UtcNow;
                this.SetConnectionState(true);

                // Pong is registered here and removed in Stop, so it exists only for a started
                // hub.
                _hub.On(PONG_METHOD_NAME, new Action<string>(this.HandlePong));

                this._log.Info("Starting Hub succeeded");
            }
            catch (Exception e)
            {
                this._log.Error(e);
            }

            // Runs even when starting failed: the armed ping timer then keeps calling Ping, which,
            // once its API ping succeeds, sees the hub disconnected and calls TryStartingAsync
            // again, so a failed start is retried on a later tick.
            try
            {                
                if (this._isFastPing)
                {
                    this.FastPing();                    
                }
                else
                {
                    this.SlowPing();
                }
            }
            catch (Exception e)
            {
                this._log.Error(e);
                // Ignore error here
            }
        }

        /// <summary>
        /// Builds the connection but does not start it; failures are only logged and leave _hub
        /// unset.
        /// </summary>
        private void CreateHub()
        {
            try
            {
                this._log.Info("");
                // The hub path is appended to the stored URL at build time, so a later URL change
                // takes effect only after Stop(true) has discarded this connection.
                this._hub = new HubConnectionBuilder()
                    .WithUrl(
                        this._webServiceUrl + "/softphoneMobileHub",
                        options =>
                        {
                            // Every HTTP handler comes from the injected factory, which is given
                            // the token getter itself rather than a token, and an infinite
                            // timeout.
                            options.HttpMessageHandlerFactory = message =>
                                {
                                    return this._clientFactory.CreateSecureHandler(
                                        this._context.GetAccessToken,
                                        Timeout.InfiniteTimeSpan,
                                        true);
                                };

                            // The bearer token for the connection comes from the same context,
                            // requested with false as the argument.
                            options.AccessTokenProvider = async () => await this._context.GetAccessToken(false);
                        })
                    .Build();

                // The server timeout starts at the slow value and is switched by FastPing and
                // SlowPing; the client's own keep-alive messages go out every 3 minutes.
                this._hub.HandshakeTimeout = TimeSpan.FromSeconds(10);
                // These three subscriptions are removed again in Stop before the hub may be
                // disposed.
                this._hub.Closed += this.HandleHubClosedAsync;
                this._hub.Reconnecting += this.HandleHubReconnectingAsync;
                this._hub.Reconnected += this.HandleHubReconnectedAsync;
                this._hub.KeepAliveInterval = TimeSpan.FromMinutes(3);
                this._hub.ServerTimeout = this._slowServerTimeout;

                this._log.Info("Creating Hub succeeded");
            }
            catch (Exception e)
            {
                this._log.Error(e);
            }
        }

        #endregion

        #region Attach/Detach

        /// <summary>
        /// Registers hub handlers for each requested group that is not yet attached, then records
        /// the union in _hubEventsType; checking the stored flags first keeps a second call from
        /// adding another handler for the same method name. With no hub, nothing is attached and
        /// nothing is recorded. Example: with SoftPhone stored and SoftPhone|Presence requested,
        /// only the presence handler is added and both flags are stored.
        /// </summary>
        public void AttachEvents(HubEventsType hubEventsType = HubEventsType.None)
        {
            lock (this._lock)
            {
                if (this._hub == null)
                {
                    return;
                }

                this._log.Info($"Attach events:{hubEventsType} to Hub");

                if (hubEventsType.HasFlag(HubEventsType.SoftPhone)
                    && !this._hubEventsType.HasFlag(HubEventsType.SoftPhone))
                {
                    this.AttachToSoftPhoneHubEvents();
                }

                if (hubEventsType.HasFlag(HubEventsType.DeviceSelection)
                    && !this._hubEventsType.HasFlag(HubEventsType.DeviceSelection))
                {
                    this.AttachToDeviceSelectionHubEvents();
                }

                if (hubEventsType.HasFlag(HubEventsType.Presence)
                    && !this._hubEventsType.HasFlag(HubEventsType.Presence))
                {
                    this.AttachToPresenceHubEvents();
                }

                this._hubEventsType |= hubEventsType;
            }
        }

        /// <summary>
        /// Removes handlers only for groups that are both requested and attached, then clears those
        /// bits; Stop passes the full stored set, which leaves it None.
        /// </summary>
        public void DetachEvents(HubEventsType hubEventsType)
        {
            lock (this._lock)
            {
                this._log.Info($"Detach events:{hubEventsType} from Hub");

                if (hubEventsType.HasFlag(HubEventsType.SoftPhone)
                    && this._hubEventsType.HasFlag(HubEventsType.SoftPhone))
                {
                    this.DetachFromSoftPhoneHubEvents();
                }

                if (hubEventsType.HasFlag(HubEventsType.DeviceSelection)
                    && this._hubEventsType.HasFlag(HubEventsType.DeviceSelection))
                {
                    this.DetachFromDeviceSelectionHubEvents();
                }

                if (hubEventsType.HasFlag(HubEventsType.Presence)
                    && this._hubEventsType.HasFlag(HubEventsType.Presence))
                {
                    this.DetachFromPresenceHubEvents();
                }

                this._hubEventsType &= ~hubEventsType;
            }
        }

        /// <summary>
        /// Sends the device id to the server's session group method; it is needed after each start
        /// and each reconnection, because both bring a new connection id.
        /// </summary>
        private Task RegisterSessionId()
        {
            return this._hub.SendAsync(ADD_SESSIONID_METHOD_NAME, _deviceId);
        }
        #endregion

        #region Ping Control

        /// <summary>
        /// Switches to fast mode: a shorter server timeout at once, an immediate ping when
        /// connected, then ticks after one second and every 3 s. The mode flag and timeout are set
        /// even while stopped, so the next start uses fast mode.
        /// </summary>
        public void FastPing()
        {
            try
            {
                this._log.Info("");
                this._isFastPing = true;

                if (this._hub != null)
                {
                    this._hub.ServerTimeout = this._fastServerTimeout;
                }

                if (isStopped)
                {
                    return;
                }

                // Ping is not awaited; its own try block logs its failures.
                if (this.IsHubConnected)
                {
                    this.Ping();
                }

                lock (this._pingTimerLock)
                {
                    try
                    {
                        // Errors from Change, such as on a timer already disposed by StopPing, are
                        // ignored.
                        this._pingTimer?.Change(TimeSpan.FromSeconds(1), this._fastPingRate);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {               
                this._log.Error(e, "Failed setting fast ping");
                // ignore error
            }
        }

        /// <summary>
        /// Same steps as FastPing, with the slow server timeout and a 5 s period.
        /// </summary>
        public void SlowPing()
        {
            try
            {
                this._log.Info("");
                this._isFastPing = false;
                if (this._hub!=null)
                {
                    this._hub.ServerTimeout = this._slowServerTimeout;
                }

                if (isStopped)
                {
                    return;
                }

                if (this.IsHubConnected)
                {
                    this.Ping();
                }

                lock (this._pingTimerLock)
                {
                    try
                    {
                        this._pingTimer.Change(TimeSpan.FromSeconds(1), this._slowPingRate);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {                
                this._log.Error(e, "Failed setting slow ping");
            }
        }

        #endregion

        #region Stop

        /// <summary>
        /// Sets the stopped flag first, so a ping tick that arrives during or after Stop cannot
        /// restart the hub.
        /// </summary>
        public void StopAndClean(bool disposeHub)
        {
            this._log.Info("Stopping Hub");
            isStopped = true;
            Stop(disposeHub);
        }

        /// <summary>
        /// Teardown shared by StopAndClean and by restarts: detaches all groups, stops pinging,
        /// unhooks the hub and reports Stopping, optionally drops the hub object, and finally stops
        /// the keep-alive timer. With disposeHub false, the same connection object is kept and
        /// reused by the next start.
        /// </summary>
        private void Stop(bool disposeHub)
        {
            this._log.Info("");
                // This clears _hubEventsType, which is why TryStartingAsync saves it beforehand.
                this.DetachEvents(this._hubEventsType);

                this.StopPing();

                if (this._hub != null)
                {
                    this._hub.Remove(PONG_METHOD_NAME);
                    this._hub.Closed -= this.HandleHubClosedAsync;
                    this._hub.Reconnecting -= this.HandleHubReconnectingAsync;
                    this._hub.Reconnected -= this.HandleHubReconnectedAsync;
                    this.SetConnectionState(false, HubConnectionChangeReason.Stopping);
                    if (disposeHub)
                    {
                        // The field is cleared at once, so the next start builds a fresh hub from
                        // the current URL and factory.
                        this._hub.DisposeAsync();
                        this._hub = null;
                    }
                }
          

            try
            {
                this._keepSoftphoneAliveTimer?.Change(-1, -1);
            }
            catch
            {
            }

            this._keepSoftphoneAliveTimer?.Dispose();
            this._keepSoftphoneAliveTimer = null;
        }

        /// <summary>
        /// Stops and disposes the ping timer; does nothing when there is none.
        /// </summary>
        private void StopPing()
        {
            if (this._pingTimer == null)
            {
                return;
            }

            lock (this._pingTimerLock)
            {
                try
                {
                    this._pingTimer.Change(-1, -1);
                }
                catch
                {
                }
            }

            this._pingTimer.Dispose();
            this._pingTimer = null;
        }

        #endregion

        #region HubEvent Subscription

        /// <summary>
        /// Registers the call-related handlers plus the server Ping handler, each of which converts
        /// a client API message into a softphone event.
        /// </summary>
        private void AttachToSoftPhoneHubEvents()
        {
            this.AttachToHub<SoftphoneStateChangedEvent>(
                this.HandleHubSoftphoneStateChangedEvent,
                SOFTPHONE_STATE_CHANGED_METHOD_NAME);
            this.AttachToHub<ClientApiDtos.CallStateChangedEvent>(this.HandleHubCallStateChangedEvent, CALL_STATE_CHANGED_METHOD_NAME);
            this.AttachToHub<ClientApiDtos.EarlySdpReceivedEvent>(
                this.HandleHubEarlySdpReceivedEvent,
                EARLY_SDP_RECEIVED_METHOD_NAME);
            this.AttachToHub<NewCallCreatedEvent>(this.HandleHubOutboundCallCreatedEvent, OUTBOUND_CALL_CREATED_METHOD_NAME);
            this.AttachToHub<NewCallFailedEvent>(this.HandleHubOutboundCallFailedEvent, OUTBOUND_CALL_FAILED_METHOD_NAME);
            this.AttachToHub<OutgoingCallInitializedEvent>(
                this.HandleHubInitOutboundEvent,
                OUTBOUND_CALL_INITIALIZED_METHOD_NAME);
            this.AttachToHub<IncomingCallInitializedEvent>(
                this.HandleHubInitInboundEvent,
                INBOUND_CALL_INITIALIZED_METHOD_NAME);
            this.AttachToHub<ClientApiDtos.SdpReceivedEvent>(this.HandleHubReceiveSdpEvent, SDP_RECEIVED_METHOD_NAME);
            this.AttachToHub<ClientApiDtos.CallPartnerChangedEvent>(this.HandleHubCallPartnerChangedEvent, CALL_PARTNER_CHANGED_METHOD_NAME);
            this.AttachToHub<ClientApiDtos.MediaConnectionCancelledEvent>(
                this.HandleHubMediaConnectionCancelledEvent,
                MEDIA_CONNECTION_CANCELLED_METHOD_NAME);

            this.AttachToHub<PingEvent>(this.HandleHubPingEvent, PING_METHOD_NAME);
        }

        /// <summary>
        /// Both handlers are removed together by DetachFromDeviceSelectionHubEvents.
        /// </summary>
        private void AttachToDeviceSelectionHubEvents()
        {
            _hub?.On<ActiveDeviceChangedEvent>(ACTIVE_DEVICE_CHANGED_METHOD_NAME, this.HandleHubActiveDeviceChangedEvent);
            _hub?.On<TelephonyServiceStateChangedEvent>(TELEPHONY_SERVICE_STATE_CHANGED_METHOD_NAME, this.HandleHubTelephonyServiceStateChangedEvent);
        }

        private void AttachToPresenceHubEvents()
        {
            _hub?.On<ClientApiDtos.PresenceChangedEvent>(PRESENCE_CHANGED_METHOD_NAME, this.HandleHubPresenceChangedEvent);
        }

        private void DetachFromSoftPhoneHubEvents()
        {
            this._hub?.Remove(SOFTPHONE_STATE_CHANGED_METHOD_NAME);
            this._hub?.Remove(CALL_STATE_CHANGED_METHOD_NAME);
            this._hub?.Remove(EARLY_SDP_RECEIVED_METHOD_NAME);
            this._hub?.Remove(OUTBOUND_CALL_CREATED_METHOD_NAME);
            this._hub?.Remove(OUTBOUND_CALL_FAILED_METHOD_NAME);
            this._hub?.Remove(OUTBOUND_CALL_INITIALIZED_METHOD_NAME);
            this._hub?.Remove(INBOUND_CALL_INITIALIZED_METHOD_NAME);
            this._hub?.Remove(SDP_RECEIVED_METHOD_NAME);
            this._hub?.Remove(CALL_PARTNER_CHANGED_METHOD_NAME);
            this._hub?.Remove(MEDIA_CONNECTION_CANCELLED_METHOD_NAME);
            this._hub?.Remove(PING_METHOD_NAME); // Cancel signalR ping if SoftphoneFunctions are disabled
        }

        private void DetachFromDeviceSelectionHubEvents()
        {
            this._hub?.Remove(ACTIVE_DEVICE_CHANGED_METHOD_NAME);
            this._hub?.Remove(TELEPHONY_SERVICE_STATE_CHANGED_METHOD_NAME);
        }

        private void DetachFromPresenceHubEvents()
        {
            this._hub?.Remove(PRESENCE_CHANGED_METHOD_NAME);
        }

        /// <summary>
        /// Returns the registration from On, or null when there is no hub; callers discard it and
        /// later remove handlers by name.
        /// </summary>
        private IDisposable AttachToHub<T>(Action<T> handler, string eventName)
        {
            return this._hub?.On<T>(eventName, handler);
        }

        #endregion

        #region Private

        /// <summary>
        /// Restart procedure shared by StartAsync and Ping, run under the semaphore. It does
        /// nothing when stopped, or when connected and not forced; otherwise it stops and disposes
        /// the current hub and starts a new one with the previously attached event groups. Stop and
        /// start failures are logged, not rethrown, and the semaphore is always released.
        /// </summary>
        private async Task TryStartingAsync(bool forceToReconnect = false)
        {
            await this._reconnectSemaphore.WaitAsync();
            try
            {
                if (this.isStopped)
                {
                    return;
                }

                // A caller that waited on the semaphore while another restart succeeded ends here
                // and does nothing.
                if (this.IsHubConnected && !forceToReconnect)
                {
                    this._log.Info("Hub already reconnected. New connectionid:"+_hub.ConnectionId);
                    this._missingPongs = 0; // Do not reconnect
                    return;
                }

                this.StopPing();
                _missingPongs = 0; //Disable other reconnectrequests

                this._log.Info("Reconnecting Hub");

                // Raised on every restart, including one requested through StartAsync, always with
                // this same message.
                this.HubReconnectingEvent?.Invoke(new EventHubException("Signal R doesn't answer to pings"));

                var eventTypes = this._hubEventsType;
                try
                {
                    this.Stop(true);
                }
                catch (Exception ce)
                {
                    this._log.Error(ce, "Stopping hub failed");
                    // Ignore stopping error
                }

                try
                {
                    await this.StartHubExAsync();
                    this.AttachEvents(eventTypes);
                }
                catch (Exception ee)
                {
                    this._log.Error(ee, "Restarting the hub failed");
                }
            }
            catch (Exception e)
            {                
                this._log.Error(e, "TryStartingAsync failed");                
                throw;
            }
            finally
            {
                this._reconnectSemaphore.Release();
            }
        }

        /// <summary>
        /// One ping tick: sends the API ping and, only if that call succeeds, checks the
        /// missing-pong count and the connection state. A failed API ping returns early, so it
        /// never triggers a restart by itself.
        /// </summary>
        private async Task Ping()
        {
            try
            {
                try
                {
                    this._log.Info("", PING_METHOD_NAME);
                    await this._context.ApiClient?.SignalRPing();
                }
                catch (Exception e)                
                {
                    this._log.Error(e, "Sending SignalRPing failed", PING_METHOD_NAME);
                    return;
                }

                // Marking the hub disconnected is what makes the check below call
                // TryStartingAsync; ShouldDoAReconnect holds the limits.
                if (this.ShouldDoAReconnect())
                {
                    this.SetConnectionState(false, HubConnectionChangeReason.PingError);
                }

                // This also restarts a hub left disconnected by an earlier failed start or by a
                // Closed event.
                if (!this.IsHubConnected)
                {
                    await this.TryStartingAsync();
                }
            }
            catch (Exception e)
            {                
                this._log.Error(e, "EventHub Ping failed", PING_METHOD_NAME);
            }
        }

        /// <summary>
        /// Called by the keep-alive timer whether or not the hub is connected; errors are logged
        /// and dropped.
        /// </summary>
        public async Task PingForKeepSoftphoneAlive()
        {
            try
            {               
                await this._context.ApiClient?.KeepSoftphoneAliveAsync();                                
            }
            catch (Exception e)

            {                
                this._log.Error(e);
                // Ignore exception
            }
        }

        /// <summary>
        /// The ShouldProcessEvent overloads decide whether a server message concerns this client;
        /// this one matches the user only.
        /// </summary>
        private bool ShouldProcessEvent(string userGuid)
        {
            return userGuid.ToGuid().Equals(this._context.UserId);
        }

        /// <summary>
        /// Matches when any listed guid equals the current user; an empty array never matches.
        /// </summary>
        private bool ShouldProcessEvent(string[] userGuids)
        {
            return userGuids.Select(entityGuid => entityGuid.ToGuid()).Contains(this._context.UserId);
        }

        /// <summary>
        /// Matches both the user and this instance's device id.
        /// </summary>
        private bool ShouldProcessEvent(string userGuid, string deviceId)
        {
            return userGuid.ToGuid() == this._context.UserId && deviceId.ToGuid() == this._deviceId;
        }

        /// <summary>
        /// Requires the user first, then any listed device id equal to this device.
        /// </summary>
        private bool ShouldProcessEvent(string userGuid, string[] deviceId)
        {
            if (userGuid.ToGuid() != this._context.UserId)
            {
                return false;
            }

            return deviceId.Any(s => s.ToGuid() == this._deviceId);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Each handler below drops messages not addressed to this client, converts the client API
        /// message and raises the matching public event; where a try block is present, conversion
        /// and subscriber errors are logged. This one is filtered by user and device.
        /// </summary>
        private void HandleHubSoftphoneStateChangedEvent(SoftphoneStateChangedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            try
            {
                this._log.Info($"SoftphoneState:{e.SoftphoneState}");
                this.SoftphoneStateChangedEvent?.Invoke(
                    new WebClientApi.Dto.Telephony.Events.SoftphoneStateChangedEventDto
                        {
                            UserGuid = e.UserGuid.ToGuid(),
                            SessionGuid = e.SessionGuid.ToGuid(),
                            SoftphoneState = e.SoftphoneState.ToSoftphoneDto()
                        });
            }
            catch (Exception r)
            {
                this._log.Error(r);
            }
        }

        /// <summary>
        /// Filtered by user only; a missing or empty STUN/TURN list becomes an empty array, so
        /// subscribers never receive null.
        /// </summary>
        private void HandleHubEarlySdpReceivedEvent(SoldeTor.Utility.ClientApiDtos.EarlySdpReceivedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid))
            {
                return;
            }

            try
            {
                this._log.Info("EarlySdpReceivedEvent");
                this.EarlySdpReceivedEvent?.Invoke(new EarlySdpReceivedEvent
                {
                    CallId = e.CallGuid.ToGuid(),
                    SdpDataXcc = e.SdpDataXcc,
                    StunTurnServers = e.StunTurnServers == null || e.StunTurnServers.Length == 0 ? new StunTurnServerDto[] {} :
                        e.StunTurnServers.Select(DtoConverter.ToSoftphoneDto).ToArray()
                });
            }
            catch (Exception t)
            {
                this._log.Error(t);
            }
        }

        /// <summary>
        /// Filtered by user and device; the client request guid is passed on as RequestId.
        /// </summary>
        private void HandleHubOutboundCallCreatedEvent(SoldeTor.Utility.ClientApiDtos.NewCallCreatedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            try
            {
                this._log.Info("OutboundCallCreatedEvent");
                this.OutboundCallCreatedEvent?.Invoke(
                    new OutboundCallCreatedEvent
                    {
                        CallId = e.CallGuid.ToGuid(),
                        CallNumber = e.PartnerNumber,
                        RequestId = e.ClientRequestGuid.ToGuid()
                    });
            }
            catch (Exception y)
            {
                this._log.Error(y);
            }
        }

        private void HandleHubOutboundCallFailedEvent(SoldeTor.Utility.ClientApiDtos.NewCallFailedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            try
            {
                this._log.Info("OutboundCallFailedEvent");
                this.OutboundCallFailedEvent?.Invoke(
                    new OutboundCallFailedEvent
                    {
                        CallId = e.CallGuid.ToGuid(),
                        RequestId = e.ClientRequestGuid.ToGuid()
                    });
            }
            catch (Exception u)
            {
                this._log.Error(u);
            }
        }

        /// <summary>
        /// Filtered by user only, so state changes of the user's calls on other devices are passed
        /// on as well.
        /// </summary>
        private void HandleHubCallStateChangedEvent(SoldeTor.Utility.ClientApiDtos.CallStateChangedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid))
            {
                return;
            }

            try
            {
                this._log.Info($"e.CallId:{e.CallGuid}, e.State:{e.State}");
                this.CallStateEvent?.Invoke(
                    new CallStateChangedEvent
                        {
                            CallId = e.CallGuid.ToGuid(),
                            State = e.State.ToSoftphoneModel(),
                            Capabilities = e.CallStateCapabilities.ToSoftphoneModel()
                        });
            }
            catch (Exception i)
            {
                this._log.Error(i);
            }
        }

        private void HandleHubInitOutboundEvent(SoldeTor.Utility.ClientApiDtos.OutgoingCallInitializedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            try
            {
                this._log.Info("EventId:" + e.EventGuid + ", CallId:" + e.CallGuid);
                // A null STUN/TURN list becomes an empty list, and DeviceGuid is taken from the
                // session guid.
                this.InitOutboundEvent?.Invoke(new OutboundCallInitializedEvent
                {
                    CallId = e.CallGuid.ToGuid(), 
                    EventGuid = e.EventGuid.ToGuid(),
                    DeviceGuid = e.SessionGuid.ToGuid(),
                    StunTurnServers = e.StunTurnServers == null ? new System.Collections.Generic.List<StunTurnServerDto>() : e.StunTurnServers.Select(DtoConverter.ToSoftphoneDto).ToList()
                });
            }
            catch (Exception o)
            {
                this._log.Error(o);
            }
        }

        /// <summary>
        /// Filtered by user only, whereas the outbound variant also requires this device.
        /// </summary>
        private void HandleHubInitInboundEvent(SoldeTor.Utility.ClientApiDtos.IncomingCallInitializedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid))
            {
                return;
            }

            try
            {
                this._log.Info("EventId:" + e.EventGuid + ", CallId:" + e.CallGuid);
                this.InitInboundEvent?.Invoke(
                    new InboundCallInitializedEvent
                        {
                            CallId = e.CallGuid.ToGuid(),
                            EventGuid = e.EventGuid.ToGuid(),
                            SdpDataXcc = e.SdpDataXcc,
                            DeviceGuid = e.SessionGuid.ToGuid(),
                            StunTurnServers = e.StunTurnServers == null ? new System.Collections.Generic.List<StunTurnServerDto>() : e.StunTurnServers.Select(DtoConverter.ToSoftphoneDto).ToList()
                        });
            }
            catch (Exception o)
            {
                this._log.Error(o);
            }
        }

        private void HandleHubMediaConnectionCancelledEvent(SoldeTor.Utility.ClientApiDtos.MediaConnectionCancelledEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            try
            {
                this._log.Info("MediaConnectionCancelledEvent received. CallGuid=" + e.CallGuid + ", SessionGuid=" + e.SessionGuid + ", UserGuid="+e.UserGuid);
                this.MediaConnectionCancelledEvent?.Invoke(new MediaConnectionCancelledEvent(e.CallGuid.ToGuid()));                
            }
            catch (Exception r)
            {
                this._log.Error(r);
            }
        }

        private void HandleHubConfigSectionChangedEvent(WebClientApi.Dto.Configuration.Events.ConfigSectionChangedEventDto e)
        {
            try
            {
                this._log.Info("");
                this.ConfigSectionChangedEvent?.Invoke(e);
            }
            catch (Exception t)
            {
                this._log.Error(t);
            }
        }

        /// <summary>
        /// Filtered by user and device; this handler has no try block, so conversion or subscriber
        /// errors are not logged here.
        /// </summary>
        private void HandleHubReceiveSdpEvent(SoldeTor.Utility.ClientApiDtos.SdpReceivedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuid))
            {
                return;
            }

            this.ReceiveSdpEvent?.Invoke(
                new SdpReceivedEvent
                    {
                        CallId = e.CallGuid.ToGuid(),
                        EventGuid = e.EventGuid.ToGuid(),
                        SdpDataXcc = e.SdpDataXcc,
                        DeviceGuid = e.SessionGuid.ToGuid(),
                        EarlyMediaEnabled = e.EarlyMediaEnabled
                    });
        }

        private void HandleHubCallPartnerChangedEvent(SoldeTor.Utility.ClientApiDtos.CallPartnerChangedEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid))
            {
                return;
            }

            this.CallPartnerChangedEvent?.Invoke(
                new CallPartnerChangedEvent
                    {
                        CallId = e.CallGuid.ToGuid(),
                        PartnerName = e.PartnerName,
                        PartnerNumber = e.PartnerNumber,
                        ContactId = e.PartnerContactId
                    });
        }

        /// <summary>
        /// Filtered by the list of affected users; the public event is raised without any data.
        /// </summary>
        private void HandleHubActiveDeviceChangedEvent(SoldeTor.Utility.ClientApiDtos.ActiveDeviceChangedEvent e)
        {
            if (!this.ShouldProcessEvent(e.AffectedUsers))
            {
                return;
            }

            this._log.Info("");
            this.ActiveDeviceChangedEvent?.Invoke();
        }

        /// <summary>
        /// Not filtered: every presence message on the connection is forwarded, together with its
        /// subscription id.
        /// </summary>
        private void HandleHubPresenceChangedEvent(ClientApiDtos.PresenceChangedEvent e)
        {
            this._log.Info("");
            this.PresenceChangedEvent?.Invoke(new PresenceChangedEvent()
            {
                PresenceItem = e.PresenceItem.ToSoftphoneDto(),
                SubscriptionId = e.SubscriptionId,
                UserGuid = e.UserGuid                                 
            });
        }

        /// <summary>
        /// Not filtered; the new state is only logged, and the event carries no data.
        /// </summary>
        private void HandleHubTelephonyServiceStateChangedEvent(ClientApiDtos.TelephonyServiceStateChangedEvent e)
        {
            this._log.Info($"{nameof(this.HandleHubTelephonyServiceStateChangedEvent)} new state:{e.State}");
            this.TelephonyServiceStateChanged?.Invoke();
        }

        /// <summary>
        /// Requires the user and this device among SessionGuids; only the event guid is passed on.
        /// </summary>
        private void HandleHubPingEvent(SoldeTor.Utility.ClientApiDtos.PingEvent e)
        {
            if (!this.ShouldProcessEvent(e.UserGuid, e.SessionGuids))
            {
                return;
            }
            if (!e.SessionGuids.Select(s => s.ToGuid()).Contains(this._deviceId))
            {
                return;
            }

            this.HubReceivedPingEvent?.Invoke(e.EventGuid.ToGuid());
        }        

        /// <summary>
        /// Called when the connection closes. It logs the chain of inner exceptions, keeps the
        /// innermost one, reports it with reason NetworkError and passes it to
        /// HubReconnectingEvent. It does not restart anything itself; the ping timer does that on
        /// its next successful API ping.
        /// </summary>
        private Task HandleHubClosedAsync(Exception error)
        {
            try
            {
                this._log.Error(error, $"HandleHubClosedAsync pre state:{this.ConnectionState}");
                // Example: for an exception wrapping an IO error that in turn wraps a socket
                // error, each inner error is logged and error ends as the socket error.
                while (error?.InnerException != null)
                {
                    error = error?.InnerException;
                    this._log.Error(error);
                }

                this.SetConnectionState(false, HubConnectionChangeReason.NetworkError, error);
                this.HubReconnectingEvent?.Invoke(error);
            }
            catch (Exception e)
            {
                this._log.Error(e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same handling as HandleHubClosedAsync, for the connection's own reconnect attempt.
        /// </summary>
        private Task HandleHubReconnectingAsync(Exception error)
        {
            try
            {
                this._log.Error(error, $"HandleHubReconnectingAsync pre state:{this.ConnectionState}");
                while (error?.InnerException != null)
                {
                    error = error?.InnerException;
                    this._log.Error(error);
                }
                this.SetConnectionState(false, HubConnectionChangeReason.NetworkError, error);
                this.HubReconnectingEvent?.Invoke(error);
            }
            catch (Exception e)
            {
                this._log.Error(e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores the connected flag and registers the device id again for the new connection id.
        /// </summary>
        private async Task HandleHubReconnectedAsync(string connectionId)
        {
            try
            {
                
                this._log.Info("Hub reconnected. New connectionid:"+connectionId);
                this.SetConnectionState(true);
                await this.RegisterSessionId();                
            }
            catch (Exception e)
            {
                this._log.Error(e);
            }
        }

        /// <summary>
        /// Answer to a ping: zeroing the counter keeps ShouldDoAReconnect false and refreshes
        /// IsAlive.
        /// </summary>
        private void HandlePong(string response)
        {
            this._missingPongs = 0;
            this._lastPongTimestamp = DateTime.UtcNow;
            this._log.Info(PONG_METHOD_NAME);
        }
        #endregion

        /// <summary>
        /// Sets the server hub.
        /// Must be called before creating HubConnectionBuilder
        /// </summary>
        public void SetClientApiUrl(string webServiceUrl)
        {
            // Only stores the value; a hub that already exists keeps its URL until it is rebuilt.
            if (webServiceUrl == this._webServiceUrl)
            {
                return;
            }

            this._log.Info("Set ClientApi Url:"+webServiceUrl);
            this._webServiceUrl = webServiceUrl;
        }

        /// <summary>
        /// Determines whether Missing 3 pings or
        /// 2 pings and FastPing is true
        /// </summary>
        private bool ShouldDoAReconnect()
        {
            // && binds tighter than ||, so this means count > 2, or count > 1 in fast mode.
            // Example: a count of 2 gives true in fast mode and false in slow mode, and a count of
            // 3 gives true in both.
            return this._missingPongs > 2 || this._missingPongs > 1 && this._isFastPing;
        }
    }
}
