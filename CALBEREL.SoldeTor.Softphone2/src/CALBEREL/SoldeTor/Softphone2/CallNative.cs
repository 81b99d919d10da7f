/*
 * Manages the media side of one call over an ICE connection. It builds the connection with local
 * and remote media, produces offer or answer SDP, applies the remote SDP, and tears the connection
 * down or rebuilds it on reset and reconnect. Create, reset and close run one at a time behind a
 * single semaphore that guards _connection, the media objects and the quality logger. For incoming
 * calls, an early-SDP path builds the answer ahead of time and publishes it through a
 * TaskCompletionSource, which creation and inbound init await. Connection, ICE and audio-stream
 * events are mapped onto the call's state properties, and stale connections are filtered out by
 * comparing them with _connection.
 */
namespace CALBEREL.SoldeTor.Softphone2
{
    using CALBEREL.SoldeTor.NativeDependencyInjection;
    using FM.IceLink;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::SoldeTor.Environment.Core.Environment;
    using global::SoldeTor.Softphone.Core;
    using global::SoldeTor.Softphone.Core.Engine;
    using global::SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;
    using global::SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
    using global::SoldeTor.Softphone.Core.Logging;
    using global::SoldeTor.Softphone.Shared;
    using global::SoldeTor.Softphone.Shared.Softphone2;
    using global::SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment;
    using global::SoldeTor.Utility.Server.Models;
    using IceConnectionState = global::SoldeTor.Softphone.Core.Engine.IceConnectionState;
    using static CALBEREL.SoldeTor.Logging.LogWithLevelExtensions;

    public abstract partial class CallNative : Call
    {
        private const bool UseGatheringStateChangeEvent = true;
        private const bool UseMOSValues = true;

        // Required to detect one way sip calls.
        // Currently needed only for Android. As in iOS the connection keeps
        // sending the requests it gets, when being in the state Connected.
        // If we put the KeepAliveInterval lower then the BindRequest is sent at least 50% out of the time during the 20s stun timeout and we get Icelink Exceptions in Sentry
        private const int ICE_CONNECTION_KEEP_ALIVE_TIMEOUT = 1000;

        /// <summary>
        /// Upper bound for CreateAnswer on both the inbound and the early-SDP path. When it
        /// expires, CreateAnswerSdp throws a TimeoutException, but the answer operation itself
        /// keeps running because Task.WhenAny does not cancel it.
        /// </summary>
        private static readonly TimeSpan CreateAnswerTimeout = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Runs once per type before first use. The library log provider and the UDP DSCP marking
        /// flags are therefore process-wide and set before any connection is built.
        /// </summary>
        static CallNative()
        {
            Log.DefaultLogLevel = LogLevel.Info;
            Log.RegisterProvider(new SoldeTorLogProvider(Log.DefaultLogLevel));
            UdpSocket.AttemptIPv4Dscp = true;
            UdpSocket.AttemptIPv6Dscp = true;
        }


        /// <summary>
        /// Current connection, and the reference point for staleness. Reset replaces it, and close
        /// and the Closed state handler set it to null. Event handlers compare the sender against
        /// it to drop events from superseded connections.
        /// </summary>
        protected Connection _connection;
        protected RemoteMedia _remoteMedia;
        private LocalMedia _localMedia;
        /// <summary>
        /// Last server list given. A later create with null servers falls back to it, and reset
        /// converts servers again only when a new list differs from it.
        /// </summary>
        private List<StunTurnServerDto> _stunTurnServers;
        /// <summary>
        /// Shared by every connection of this call. It is fed from raised control frames in
        /// StreamOnRaiseControlFrames and handed to each new quality logger.
        /// </summary>
        private readonly RoundTripTimeFilterManager _roundTripTimeFilter = new RoundTripTimeFilterManager(RoundTripTimeFilter.FilterType.CALBEREL);
        /// <summary>
        /// One-permit semaphore serializing CreateConnectionAsync, ResetConnectionAsync and
        /// CloseAsync. SemaphoreSlim is not reentrant, so none of these may be called from inside
        /// another while it holds the lock.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        private IConnectionQualityLogger _connectionQualityLogger;
        /// <summary>
        /// Replaced in AttachConnectionEvents for every connection. Only its event subscriptions
        /// are removed on detach.
        /// </summary>
        private IAudioStreamMonitor _audioStreamMonitor;

        protected readonly INativeDependencyContainer NativeDependencies;
        protected IC4BConnectionFactory ConnectionFactory;

        private bool _earlyMediaEnabled;
        private bool _shouldDetectSound;

        /// <summary>
        /// Answer built ahead of time by OnEarlySdpForIncomingCallAsync. OnInitInboundAsync reuses
        /// it, and ResetLocalSdp clears it.
        /// </summary>
        private SessionDescription _localSdp;
        /// <summary>
        /// Null when no early answer is pending. Otherwise it completes with true on success or
        /// false on failure, or is cancelled by ResetLocalSdp; WaitLocalSdp awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _localSdpTcs;
        /// <summary>
        /// Set after a remote description has been applied, and makes OnReceiveSdpAsync ignore
        /// later server SDP. RenegotiateSdpAsync clears it so the renegotiated answer gets applied.
        /// </summary>
        protected bool _remoteDescriptionReceived;
        /// <summary>
        /// Last early remote SDP. ResetMediaAsync replays it onto the rebuilt connection.
        /// </summary>
        private string _remoteSdp;

        protected CallNative(
            CallService service,
            INativeDependencyContainer container,
            Guid id,
            bool incoming,
            string number,
            string partner,
            CallCapability capabilities) : base(service, container.CoreContainer, id, incoming, number, partner, capabilities)
        {
            LogSoftphone.Instance.Info($"CallId:{Id} ");

            NativeDependencies = container;
            // One connection factory per call, bound to this call's id and server. Create and
            // reset both build their connections through it.
            ConnectionFactory = NativeDependencies.CreateCALBERELConnectionFactory(id, DependencyResolver.ServerCommunication.Server);
        }

        /// <summary>
        /// Called by create and reset. The caller subscribes SoundDetectedHandler on the result.
        /// </summary>
        protected abstract Task<RemoteMedia> CreateRemoteMedia(AecContext aecContext = null);

        /// <summary>
        /// Applied to every offer and answer before it becomes the local description or is stored
        /// for later use.
        /// </summary>
        protected abstract SessionDescription ConfigureSdp(SessionDescription sdp);

        public override bool EarlyMediaEnabled
        {
            get => _earlyMediaEnabled;
            set
            {
                // Repeated sets with the same value do nothing, so sound detection is not
                // restarted or stopped twice.
                if (_earlyMediaEnabled == value)
                {
                    return;
                }

                _earlyMediaEnabled = value;

                // If our call is ringing, there could be early media send by remote, so start sound detection.
                // We do this here, because the SessionDescription contains only the early audio stream if
                // remote provides early media, so we cannot determine if we should for early media in CreateConnection. 
                if (State == MonoState.Ringing)
                {
                    ShouldDetectSound = value;
                }
            }
        }

        public override bool ShouldDetectSound
        {
            get => _shouldDetectSound;
            set
            {
                // The same-value guard keeps StartDetectingSound and StopDetectingSound from being
                // called repeatedly.
                if (_shouldDetectSound == value)
                {
                    return;
                }

                if (value)
                {
                    LogSoftphone.Instance.Info($"CallId:{Id} Start detecting sound");
                    // With no remote media yet, only the flag changes. Media created later does
                    // not read this flag.
                    _remoteMedia?.StartDetectingSound();
                }
                else
                {
                    LogSoftphone.Instance.Info($"CallId:{Id} Stop detecting sound");
                    _remoteMedia?.StopDetectingSound();
                }

                _shouldDetectSound = value;
            }
        }

        public override async Task DisconnectMediaAsync()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} ");

            // Closes with reconnectPending false, so both state properties end as Closed.
            await CloseAsync().ConfigureAwait(false);
        }

        public override async Task ResetMediaAsync()
        {
            LogSoftphone.Instance.Info($"CallId:{Id} ");

            // Rebuilds the connection but keeps the current media and servers; the Wi-Fi-only flag
            // follows the active network. Throws InvalidOperationException when there is no
            // connection to reset.
            await ResetConnectionAsync(null, null, null, NetworkManager.Instance.IsWifiNetworkActive()).ConfigureAwait(false);

            // Either the remote SDP takes longer to arrive than the mute, or the remote aggregator shows a queued call from a former session if this would not happen. So put it in again now.
            if (_remoteSdp != null)
            {
                // Re-runs early answer creation against the new connection, because the reset
                // cleared the previous local SDP.
                await OnEarlySdpForIncomingCallAsync(_remoteSdp).ConfigureAwait(false);
            }
        }

        public override bool SetMute(bool isMute)
        {
            var audioStream = _connection?.AudioStream;

            // Without a connection or audio stream, IsMuted is left unchanged and false reports
            // that nothing was applied.
            if (audioStream == null)
            {
                return false;
            }

            audioStream.InputMuted = isMute;
            IsMuted = isMute;

            return true;
        }

        public override void SendDtmfTones(string dtmfString)
        {
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Sending Dtmf:{dtmfString}");

                var audioStream = _connection?.AudioStream;

                // The tone string is parsed and inserted on the current audio stream.
                // SentDtmfTones grows and the service is told only when InsertDtmfTones returns
                // true.
                if (audioStream != null && audioStream.InsertDtmfTones(Dtmf.Tone.FromToneString(dtmfString)))
                {
                    SentDtmfTones += dtmfString;
                    Service.OnDtmfToneChange(dtmfString);
                }
                else
                {
                    LogSoftphone.Instance.Warn($"CallId:{Id} Cannot send Dtmf:{dtmfString}");
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from parsing the tone string, is logged and
                // swallowed, so callers never see DTMF failures.
                LogSoftphone.Instance.Error(e, $"CallId:{Id} ");
            }
        }

        public async Task CreateConnectionAsync(
            LocalMedia localMedia,
            AecContext aecContext = null,
            IEnumerable<StunTurnServerDto> stunTurnServers = null,
            TrickleIcePolicy tricklePolicy = TrickleIcePolicy.FullTrickle,
            bool useWifiIpOnly = true)
        {
            // Waits outside the lock for a pending early answer, so a connection is not created
            // while that answer is still being built.
            await WaitLocalSdp().ConfigureAwait(false);

            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // A no-op when a connection already exists. Example: after CloseAsync(true) has
                // set it to null during a reconnect, this builds a fresh connection.
                if (_connection != null)
                {
                    return;
                }

                _localMedia = localMedia ?? throw new ArgumentNullException(nameof(localMedia));

                LogSoftphone.Instance.Info($"CallId:{Id}");

                // A null server list keeps the one stored from an earlier call.
                _stunTurnServers = stunTurnServers?.ToList() ?? _stunTurnServers;
                var iceServers = await StunTurnServerConverter.ToIceServers(_stunTurnServers).ConfigureAwait(false);

                var remoteMedia = await CreateRemoteMedia(aecContext);
                remoteMedia.SoundDetected += SoundDetectedHandler;

                _remoteMedia = remoteMedia ?? throw new ArgumentNullException(nameof(remoteMedia));
                // The connection uses the service's IP versions and the given trickle policy.
                // Events are attached right away so no state change is missed.
                _connection = ConnectionFactory.CreateConnection(localMedia, remoteMedia, Service.UsedIpVersions, iceServers, tricklePolicy, useWifiIpOnly);
                AttachConnectionEvents(_connection);

                // The quality logger is started later, by the state handler, once WebRTCState
                // reaches Connected.
                _connectionQualityLogger = new ConnectionQualityLogger(_connection, _remoteMedia, _roundTripTimeFilter, LogSoftphone.Instance, Id, ShortId);
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        public async Task ResetConnectionAsync(LocalMedia localMedia = null, AecContext aecContext = null, IEnumerable<StunTurnServerDto> stunTurnServers = null, bool useWifiIpOnly = true)
        {
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Captured before replacement, so the old connection can be detached and closed
                // after the new one is installed.
                var currentConnection = _connection;
                if (currentConnection == null)
                {
                    throw new InvalidOperationException("No active connection for reset available!");
                }

                LogSoftphone.Instance.Info($"CallId:{Id} ENTER");

                if (localMedia == null)
                {
                    localMedia = _localMedia;
                }

                // The old connection's ICE servers are reused unless a new list differs element by
                // element, judged by SequenceEqual with StunTurnServerDto equality.
                var iceServers = currentConnection.IceServers;
                if (stunTurnServers != null)
                {
                    if (_stunTurnServers == null || !_stunTurnServers.SequenceEqual(stunTurnServers))
                    {
                        _stunTurnServers = stunTurnServers.ToList();
                        iceServers = await StunTurnServerConverter.ToIceServers(_stunTurnServers).ConfigureAwait(false);
                    }
                }

                var remoteMedia = _remoteMedia;
                // Remote media is rebuilt only when there is none, or when a non-null AEC context
                // differs from the current one. A null aecContext keeps the existing media.
                if (remoteMedia == null || (aecContext != null && aecContext != remoteMedia.AecContext))
                {
                    if (remoteMedia != null)
                    {
                        remoteMedia.SoundDetected -= SoundDetectedHandler;
                        remoteMedia.Destroy();
                    }

                    remoteMedia = await CreateRemoteMedia(aecContext);
                    remoteMedia.SoundDetected += SoundDetectedHandler;
                }

                _localMedia = localMedia;
                _remoteMedia = remoteMedia;

                // Stop current connection quality logger
                _connectionQualityLogger.Stop();
                // The replacement connection keeps the old connection's trickle policy; only the
                // media, servers and Wi-Fi flag can change.
                _connection = ConnectionFactory.CreateConnection(localMedia, remoteMedia, Service.UsedIpVersions, iceServers, currentConnection.TrickleIcePolicy, useWifiIpOnly);
                AttachConnectionEvents(_connection);
                // Attach a new connection quality logger.
                _connectionQualityLogger = new ConnectionQualityLogger(_connection, _remoteMedia, _roundTripTimeFilter, LogSoftphone.Instance, Id, ShortId);

                // The old connection is detached only after _connection points to the new one,
                // which keeps the new monitor's events. Detaching before Close also keeps the old
                // connection's Closed event from reaching the state handler, which would otherwise
                // tear down the new media.
                DetachConnectionEvents(currentConnection);
                currentConnection.Close();

                // The fresh connection starts from New in both state properties until its own
                // events arrive.
                IceConnectionState = IceConnectionState.New;
                WebRTCState = WebRTCState.New;

                // Every connection needs its own SDP
                // Has to be called after the connection is recreated also _localSdp has to be set previously to null
                ResetLocalSdp();

                LogSoftphone.Instance.Info($"CallId:{Id} EXIT");
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        private async Task CloseAsync(bool reconnectPending = false)
        {
            await _connectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id}");

                var currentConnection = _connection;
                // _connection is set to null before Close so the state and ICE handlers treat the
                // closing connection as stale. DoClose runs even when there was no connection.
                _connection = null;

                if (currentConnection != null)
                {
                    _connectionQualityLogger.Stop();
                    DetachConnectionEvents(currentConnection);
                    currentConnection.Close();
                }

                DoClose(reconnectPending);
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        private void DoClose(bool reconnectPending = false)
        {
            try
            {
                // During a reconnect the state properties keep their values, so observers do not
                // see Closed between the old and the new connection.
                if (!reconnectPending)
                {
                    IceConnectionState = IceConnectionState.Closed;
                    WebRTCState = WebRTCState.Closed;
                }

                try
                {
                    if (_remoteMedia != null)
                    {
                        _remoteMedia.SoundDetected -= SoundDetectedHandler;
                        // Destroy is bounded to one second through TaskHelper. Any exception is
                        // only logged, and the media references are dropped in every case.
                        TaskHelper.RunAndAbortAfter(() => { _remoteMedia?.Destroy(); }, TimeSpan.FromSeconds(1));
                    }
                }
                catch (Exception e)
                {
                    LogSoftphone.Instance.Warn($"{e}");
                }

                _remoteMedia = null;
                _localMedia = null;

                // Clears the early-answer state, so the next connection must build its own SDP.
                ResetLocalSdp();
                _connectionQualityLogger?.Stop();
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
            }
        }

        /// <summary>
        /// Sequence: close keeping states, check the API, create a connection, build an offer, then
        /// renegotiate with the server. Failures are logged and rethrown. A cancellation seen
        /// between steps returns silently and leaves whatever the last completed step produced.
        /// </summary>
        public async Task ReconnectAsync(
            LocalMedia localMedia,
            AecContext aecContext,
            List<StunTurnServerDto> stunTurnServers,
            CancellationToken cancellationToken)
        {
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} closing connection");
                await CloseAsync(true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id} closing connection failed");
                throw;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Reconnect canceled");
                return;
            }

            (bool success, Exception exception) = await DependencyResolver.ServerCommunication.ApiClient.IsApiConnectedWithExceptionDetails().ConfigureAwait(false);
            if (!success)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Api is not reachable. Can't reconnect the call");
                // The exception returned by the reachability check is rethrown as the failure
                // cause.
                throw exception;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Reconnect canceled");
                return;
            }

            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} recreating connection");
                // The connection is rebuilt with full trickle and a Wi-Fi-only flag taken from the
                // active network at this moment.
                await CreateConnectionAsync(localMedia, aecContext, stunTurnServers, TrickleIcePolicy.FullTrickle, NetworkManager.Instance.IsWifiNetworkActive()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id} recreating connection failed");
                throw;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Reconnect canceled");
                return;
            }

            var newLocalSdp = string.Empty;
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} recreating sdp");
                newLocalSdp = await CreateNewSdpAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id} recreating connection failed");
                throw;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Reconnect canceled");
                return;
            }

            // Sends the new offer; the server's answer is applied through OnReceiveSdpAsync.
            await RenegotiateSdpAsync(newLocalSdp, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes the call's handlers and creates a fresh audio monitor. It receives
        /// ShouldDisconnectOnControlBlockDelays as a predicate, which it can use to decide on
        /// disconnecting for delayed report blocks. Every attached connection must later go through
        /// DetachConnectionEvents.
        /// </summary>
        private void AttachConnectionEvents(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            connection.OnStateChange += ConnectionOnStateChangeHandler;
            connection.OnLocalCandidate += ConnectionOnLocalCandidateHandler;
            connection.OnIceConnectionStateChange += ConnectionOnIceConnectionStateChange;

            connection.AudioStream.OnStateChange += AudioStream_OnStateChange;

            // A new monitor is created for every connection; detach unsubscribes it only for the
            // call's current connection (or when the call has none left), so detaching the
            // replaced connection after a reset keeps the new monitor's events.
            _audioStreamMonitor = new AudioStreamMonitor(connection.AudioStream, LogSoftphone.Instance, ShouldDisconnectOnControlBlockDelays);
            _audioStreamMonitor.FirstFrameReceived += OnFirstFrameReceived;
            _audioStreamMonitor.DelayedReportBlocks += OnDelayedReportBlocks;

            AttachConnectionDebugEvents(connection);
            AttachStreamDebugEvents(connection.AudioStream);
            AttachDataStreamDebugEvents(connection.DataStream);
        }

        private void DetachConnectionEvents(Connection connection)
        {
            try
            {
                if (connection == null)
                {
                    return;
                }

                connection.OnStateChange -= ConnectionOnStateChangeHandler;
                connection.OnLocalCandidate -= ConnectionOnLocalCandidateHandler;
                connection.OnIceConnectionStateChange -= ConnectionOnIceConnectionStateChange;

                if (connection.AudioStream != null)
                {
                    connection.AudioStream.OnStateChange -= AudioStream_OnStateChange;
                }

                // The monitor is shared state, so a replaced connection's detach leaves it alone.
                // Detach removes its handlers only when this is the current connection or the call
                // has none left.
                if (_audioStreamMonitor != null && (_connection == null || connection == _connection))
                {
                    _audioStreamMonitor.FirstFrameReceived -= OnFirstFrameReceived;
                    _audioStreamMonitor.DelayedReportBlocks -= OnDelayedReportBlocks;
                }

                DetachConnectionDebugEvents(connection);
                DetachStreamDebugEvents(connection.AudioStream);
                DetachDataStreamDebugEvents(connection.DataStream);
            }
            catch
            {
            }
        }

        private void ConnectionOnIceConnectionStateChange(Connection connection)
        {
            try
            {
                // Events from a replaced connection are dropped, so an old connection cannot
                // overwrite the call's ICE state.
                if (connection != _connection)
                {
                    return;
                }

                LogSoftphone.Instance.Info($"CallId:{Id} ice state {connection?.IceConnectionState}");

                var state = IceLinkMapper.MapIceConnectionStateToCallConnectionState(connection?.IceConnectionState ?? FM.IceLink.IceConnectionState.New);
                IceConnectionState = state;
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
            }
        }

        /// <summary>
        /// Maps connection state into WebRTCState. A Checking result returns early, so WebRTCState
        /// does not fall back while candidates are still being applied. Only the current connection
        /// updates WebRTCState or closes media.
        /// </summary>
        private void ConnectionOnStateChangeHandler(Connection conn)
        {
            try
            {
                var connection = (CALBERELConnection)conn;

                LogSoftphone.Instance.Info($"CallId:{Id} connection.State:{connection.State}");

                // Some devices/OS need some time to process/apply all the ICE candidates, in such cases
                // the ice connection state changes to "Checking" and the connection state changes back to "connecting".
                // Therefore we need to make sure that the ice connection state change to "connected".
                if (connection.State == ConnectionState.Connected)
                {
                    // Needed for android, see comment above the constant.
                    connection.SetKeepAliveInterval(ICE_CONNECTION_KEEP_ALIVE_TIMEOUT);
                }

                var state = IceLinkMapper.MapConnectionStateToCallState(connection.State);
                if (state == WebRTCState.IceConnectionChecking)
                {
                    return;
                }

                // Ensure that we have the corresponding ice connection status before
                // setting the web rtc status "Connected".
                if (connection == _connection)
                {
                    WebRTCState = state;
                }

                if (state == WebRTCState.Closed)
                {
                    // Detached on Closed whether current or stale. A current connection also loses
                    // its logger, is set to null and closes media through DoClose without taking
                    // the connection lock.
                    DetachConnectionEvents(connection);
                    if (connection == _connection)
                    {
                        _connectionQualityLogger.Stop();
                        _connection = null;
                        DoClose();
                    }
                }
                else if (WebRTCState == WebRTCState.Connected)
                {
                    _connectionQualityLogger.Start();
                }
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
            }
        }

        private void ConnectionOnLocalCandidateHandler(Connection connection, Candidate candidate)
        {
            LogSoftphone.Instance.Info($"CallId:{Id} Local Candidate: {candidate.ToJson()}");
        }

        /// <summary>
        /// One-shot: the first detected sound stops detection, unsubscribes itself and stops the
        /// outgoing ringtone.
        /// </summary>
        private void SoundDetectedHandler(object sender, EventArgs args)
        {
            LogSoftphone.Instance.Info($"CallId:{Id} Sound detected");
            ShouldDetectSound = false;
            _remoteMedia.SoundDetected -= SoundDetectedHandler;
            Service.StopOutgoingRingtone();
        }

        public override async Task<string> OnInitOutboundAsync()
        {
            try
            {
                await base.OnInitOutboundAsync().ConfigureAwait(false);

                // Builds an offer on the connection that must already exist, sets it as local
                // description and returns it serialized.
                return await CreateOfferSdp(_connection);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
                throw;
            }
        }

        public override async Task<string> OnInitInboundAsync(string remoteSdp)
        {
            try
            {
                var connection = _connection;

                // We have to recreate the connection if the first server SDP does not match the 
                // first early media SDP. E.g. if the UUID of the agent in the server SDP is different
                // than the one in the early media SDP. Currently (March 2020) this only happens in
                // the android emulator, the connection needs to be recreated. Without this an OPUS transcode error
                // is thrown in the android emulator and the call drops.
                if (connection.State != ConnectionState.New && connection.State != ConnectionState.Initializing)
                {
                    LogSoftphone.Instance.Info($"CallId:{Id} connection.State:{connection.State}. Resetting");
                    await ResetConnectionAsync(null, null, null, NetworkManager.Instance.IsWifiNetworkActive()).ConfigureAwait(false);
                    connection = _connection;
                }

                await WaitLocalSdp().ConfigureAwait(false);

                // Android sends the local SDP for the incoming call as early media, overtaking
                // the incoming call, so at this point we already have a local SDP.
                var localSdp = _localSdp;
                // Example: when early SDP already produced an answer, the remote SDP and
                // CreateAnswer steps are skipped and only the local description is set.
                if (localSdp == null)
                {
                    await SetRemoteSdp(connection, remoteSdp, true);
                    localSdp = await CreateAnswerSdp(connection, CreateAnswerTimeout);
                }
                else
                {
                    LogSoftphone.Instance.Info($"CallId:{Id} Using existing {nameof(localSdp)}");
                }

                // The answer becomes the local description only here, for both the new and the
                // reused answer; the early-SDP path never sets it.
                localSdp = await connection.SetLocalDescription(localSdp).ToTask().ConfigureAwait(false);
                var localSdpSerialized = localSdp.SerializeSdp();

                LogSoftphone.Instance.Info($"CallId:{Id}/#{ShortId}# origin:Incoming localSdpSerialized:{localSdpSerialized}");
                return localSdpSerialized;
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
                throw;
            }
        }

        public override async Task OnEarlySdpForIncomingCallAsync(string remoteSdp)
        {
            try
            {
                // Waits for any earlier early answer before installing a new completion source, so
                // two early answers never run at once.
                await WaitLocalSdp().ConfigureAwait(false);

                // Normally this would be receiving an new remote SDP during the call. Later we will call
                // "OnReceiveSdpAsync" callback so we have to prevent double handling.
                _remoteSdp = remoteSdp;
                _localSdpTcs = new TaskCompletionSource<bool>();

                var connection = _connection;
                // "SetRemoteDescriptionWithIceRole(remoteSdp, true)" will finish quite fast while FM.IceLink misses the caller candidates sometimes,
                // "CreateAnswerWithIceRole" will process the remote ice candidates and waits for "GatheringComplete".
                // We have to make sure we have the whole local SDP available before we send other commands like "SetMute",
                // because the remote application answers with an error if any of those commands arrive to fast. 
                // The remote SDP does not have to be set as the remote SDP from the server will be same. 
                await SetRemoteSdp(connection, remoteSdp, true);
                _localSdp = await CreateAnswerSdp(connection, CreateAnswerTimeout);
                LogSoftphone.Instance.Info($"CallId:{Id} localSdp created. {_localSdp?.SerializeSdp()}");

                // Completes with true on success and false on failure. A false result does not
                // throw in WaitLocalSdp, so waiters carry on after a failed early answer.
                _localSdpTcs.SetResult(true);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
                _localSdpTcs.SetResult(false);
                throw;
            }
        }

        /// <summary>
        /// Completes at once when no early answer is pending. Awaiting a source cancelled by
        /// ResetLocalSdp throws TaskCanceledException.
        /// </summary>
        private async Task WaitLocalSdp()
        {
            var waitTask = _localSdpTcs?.Task;
            await (waitTask ?? Task.CompletedTask).ConfigureAwait(false);
        }

        private void ResetLocalSdp()
        {
            // TrySetCanceled does nothing on an already completed source, so resetting after
            // success or failure is harmless.
            _localSdpTcs?.TrySetCanceled();
            _localSdpTcs = null;
            _localSdp = null;
        }
        
        protected async Task<string> CreateNewSdpAsync()
        {
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id}");
                // Builds a renegotiation offer on the current connection, which must already
                // exist.
                return await CreateOfferSdp(_connection);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
                throw;
            }
        }

        public override async Task OnReceiveSdpAsync(string sdp)
        {
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} _remoteDescriptionReceived:{_remoteDescriptionReceived}, serverSdp:{sdp}");

                // Ignored once any remote description has been applied, for example through early
                // SDP or inbound init. Renegotiation clears the flag first.
                if (_remoteDescriptionReceived)
                {
                    return;
                }

                // Server SDP is applied as an answer, since offer is false.
                await SetRemoteSdp(_connection, sdp, false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id}");
                throw;
            }
        }

        private async Task SetRemoteSdp(Connection connection, string remoteSdp, bool offer)
        {
            // The offer flag selects whether the text is read as an offer or as an answer.
            var signalRRemoteSdp = remoteSdp.DeserializeSdp(offer);

            LogSoftphone.Instance.Info($"CallId:{Id} Calling SetRemoteDescriptionWithIceRole with {nameof(remoteSdp)} {remoteSdp}");
            await ((CALBERELConnection)connection).SetRemoteDescriptionAsync(signalRRemoteSdp).ConfigureAwait(false);

            // Set only after the description was applied; a failure leaves the flag unchanged.
            _remoteDescriptionReceived = true;
        }

        private async Task<SessionDescription> CreateAnswerSdp(Connection connection, TimeSpan timeout)
        {
            LogSoftphone.Instance.Info($"CallId:{Id} Calling {nameof(connection.CreateAnswer)}");

            var createAnswerTask = connection.CreateAnswer().ToTask();
            var timeoutTask = Task.Delay(timeout);
            // Races CreateAnswer against the delay and throws when the delay finishes first. The
            // answer is returned without being set as local description.
            if (await Task.WhenAny(createAnswerTask, timeoutTask) == timeoutTask)
            {
                throw new TimeoutException($"{nameof(connection.CreateAnswer)} timeout ({CreateAnswerTimeout})");
            }

            var sdp = await createAnswerTask.ConfigureAwait(false);
            sdp = ConfigureSdp(sdp);

            return sdp;
        }

        private async Task<string> CreateOfferSdp(Connection connection)
        {
            var sdp = await connection.CreateOffer().ToTask().ConfigureAwait(false);
            sdp = ConfigureSdp(sdp);
            // The offer is set as local description right away, and the SDP returned by
            // SetLocalDescription is what gets serialized.
            sdp = await connection.SetLocalDescription(sdp).ToTask().ConfigureAwait(false);

            var localSdpSerialized = sdp.SerializeSdp();

            LogSoftphone.Instance.Info($"CallId:{Id}/#{ShortId}# origin:Outgoing clientSdp:{localSdpSerialized}");
            return localSdpSerialized;
        }

        protected async Task RenegotiateSdpAsync(string newLocalSdp, CancellationToken cancellationToken)
        {
            string newRemoteSdp;
            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} renegotiating sdp");
                // Cleared before the request so the answer below passes the guard in
                // OnReceiveSdpAsync.
                _remoteDescriptionReceived = false;
                newRemoteSdp = await DependencyResolver.ServerCommunication.ApiClient.StartSdpRenegotiationAsync(newLocalSdp, Id).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id} renegotiating sdp failed");
                throw;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} RenegotiateSdp canceled");
                return;
            }

            // A null or empty answer leaves the remote description and the cleared flag as they
            // are.
            if (string.IsNullOrEmpty(newRemoteSdp))
            {
                LogSoftphone.Instance.Info($"CallId:{Id} Server answered with an empty SDP. Assume the previous SDP did not change.");
                return;
            }

            try
            {
                LogSoftphone.Instance.Info($"CallId:{Id} applying new xcc sdp");
                await OnReceiveSdpAsync(newRemoteSdp).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e, $"CallId:{Id} applying new xcc sdp failed");
                throw;
            }
        }

        private void AudioStream_OnStateChange()
        {
            // Reads the current connection's stream rather than a sender, because the event
            // carries no arguments.
            var connection = _connection;
            if (connection?.AudioStream != null)
            {
                LogSoftphone.Instance.Info($"CallId:{Id} AudioStream new State:{connection.AudioStream.State}");
                AudioStreamState = IceLinkMapper.MapStreamStateToCallStreamState(connection.AudioStream.State);
            }
        }

        private void OnFirstFrameReceived(object sender, EventArgs args)
        {
            Service.OnFirstAudioFrameReceived(this);
        }

        private void OnDelayedReportBlocks(object sender, EventArgs args)
        {
            // Delayed report blocks mark the ICE state as Quality.
            IceConnectionState = IceConnectionState.Quality;
        }

        private bool ShouldDisconnectOnControlBlockDelays()
        {
            // True only when ICE is Connected and the call is in none of the three held states.
            // Example: a Held call returns false even while connected.
            return IceConnectionState == IceConnectionState.Connected &&
                   State != MonoState.Held &&
                   State != MonoState.Held_Puttingheld &&
                   State != MonoState.Held_Hung;
        }
    }
}
