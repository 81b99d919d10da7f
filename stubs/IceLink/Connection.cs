// Stand-in for the WebRTC media library's connection (FM.IceLink), written from the app's calls: real SDP offer/answer from the machine's addresses and the configured codecs, states raised in order, no media.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FM.IceLink.Sdp;
using FM.IceLink.Sdp.Ice;

namespace FM.IceLink
{
    public enum ConnectionState
    {
        New,
        Initializing,
        Connecting,
        Connected,
        Failing,
        Failed,
        Closing,
        Closed
    }

    public enum IceConnectionState
    {
        New,
        Checking,
        Connected,
        Failed,
        Closed
    }

    public enum SignallingState
    {
        New,
        HaveLocalOffer,
        HaveRemoteOffer,
        Stable,
        Closed
    }

    public enum IceGatheringState
    {
        New,
        Gathering,
        Complete
    }

    public enum IceRole
    {
        Controlling,
        Controlled
    }

    public enum AddressType
    {
        Invalid = 0,
        IPv4 = 1,
        IPv6 = 2,
        IPV4 = IPv4,
        IPV6 = IPv6
    }

    public enum TrickleIcePolicy
    {
        FullTrickle
    }

    /// <summary>
    /// A STUN or TURN server. This stand-in gathers host candidates only and contacts no server.
    /// </summary>
    public class IceServer
    {
        public IceServer(string url, string username = null, string password = null)
        {
            Url = url ?? throw new ArgumentNullException(nameof(url));
            Username = username;
            Password = password;
        }

        public string Url { get; }
        public string Username { get; }
        public string Password { get; }
    }

    /// <summary>
    /// An ICE candidate of one media section.
    /// </summary>
    public class Candidate
    {
        internal Candidate(CandidateAttribute attribute, string sdpMid, int sdpMLineIndex)
        {
            Attribute = attribute;
            SdpMid = sdpMid;
            SdpMLineIndex = sdpMLineIndex;
        }

        internal CandidateAttribute Attribute { get; }
        internal string SdpMid { get; }
        internal int SdpMLineIndex { get; }

        public string ToJson()
        {
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["candidate"] = "candidate:" + Attribute.Value,
                ["sdpMid"] = SdpMid,
                ["sdpMLineIndex"] = SdpMLineIndex
            });
        }
    }

    public class CodecStats
    {
        public string Name { get; set; }
    }

    public class MediaReceiverStats
    {
        public string Id { get; set; }
        public DateTime Timestamp { get; set; }
        public CodecStats Codec { get; set; }
        public int Jitter { get; set; }
        public long BytesReceived { get; set; }
        public long PacketsReceived { get; set; }
        public long PacketsLost { get; set; }
        public long PacketsDiscarded { get; set; }
    }

    public class MediaSenderStats
    {
        public string Id { get; set; }
        public DateTime Timestamp { get; set; }
        public CodecStats Codec { get; set; }
        public long SynchronizationSource { get; set; }
        /// <summary>Milliseconds; -1 when not measured.</summary>
        public int RoundTripTime { get; set; }
        /// <summary>0 (worst) to 1 (best), from the loss reported by the remote side.</summary>
        public double NetworkQuality { get; set; }
        public long BytesSent { get; set; }
        public long PacketsSent { get; set; }
    }

    public class MediaStreamStats
    {
        public DateTime Timestamp { get; set; }
        public MediaReceiverStats Receiver { get; set; }
        public MediaSenderStats Sender { get; set; }
    }

    public class ConnectionStats
    {
        public MediaStreamStats[] MediaStreams { get; set; } = new MediaStreamStats[0];
        public MediaStreamStats MediaStream => MediaStreams.FirstOrDefault();
        public MediaStreamStats AudioStream { get; set; }
        public bool IsHost { get; set; }
        public bool IsReflexive { get; set; }
        public bool IsRelayed { get; set; }
    }

    /// <summary>
    /// A peer connection carrying one audio stream. Offers and answers are SDP built from the host
    /// candidates gathered on this machine's addresses (of the address types allowed) and the
    /// stream's codecs. Once both descriptions are applied it checks whether a candidate pair of
    /// one address family exists and goes Connected (or Failed); no packets are exchanged.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// The checks in this stub are only a fixed 50 ms wait, after which the highest-priority
        /// pair of one address family is taken. No STUN binding requests are sent. In ICE (RFC
        /// 8445), by contrast, a pair succeeds only when its connectivity checks get responses.
        /// </summary>
        private static readonly TimeSpan CheckDuration = TimeSpan.FromMilliseconds(50);

        private readonly object _lock = new object();
        private readonly string _iceUfrag = RandomToken(8);
        private readonly string _icePwd = RandomToken(24);
        private readonly long _sessionId = Random.Shared.NextInt64(1, long.MaxValue);
        private readonly string _cname = RandomToken(16);
        private long _IceTieBreaker = Random.Shared.NextInt64();
        private int _sessionVersion = 1;
        private string _fingerprint;
        private List<CandidateAttribute> _gathered;
        private SessionDescription _localDescription;
        private SessionDescription _remoteDescription;
        private CandidateAttribute[] _remoteCandidates = new CandidateAttribute[0];
        private (CandidateAttribute local, CandidateAttribute remote)? _selectedPair;
        private CancellationTokenSource _checks;

        public Connection(Stream[] streams)
        {
            if (streams == null)
            {
                throw new ArgumentNullException(nameof(streams));
            }
            AudioStream = streams.OfType<AudioStream>().FirstOrDefault()
                ?? throw new ArgumentException("A connection needs an audio stream.", nameof(streams));
            DataStream = streams.OfType<DataStream>().FirstOrDefault();
        }

        public event Action<Connection> OnStateChange;
        public event Action<Connection> OnIceConnectionStateChange;
        public event Action<Connection> OnSignallingStateChange;
        public event Action<Connection> OnGatheringStateChange;
        public event Action<Connection, Candidate> OnLocalCandidate;
        public event Action<Connection, Candidate> OnRemoteCandidate;
        public event Action<Connection, SessionDescription> OnLocalDescription;
        public event Action<Connection, SessionDescription> OnRemoteDescription;
        // Raised by renegotiations that rename or remove streams, which this stand-in never makes.
#pragma warning disable CS0067
        public event Action<string, string> OnExternalIdChange;
        public event Action<Stream> OnRemoteRemoveStream;
#pragma warning restore CS0067

        public AudioStream AudioStream { get; }
        public DataStream DataStream { get; }
        public IceServer[] IceServers { get; set; } = new IceServer[0];
        public TrickleIcePolicy TrickleIcePolicy { get; set; } = TrickleIcePolicy.FullTrickle;
        /// <summary>The address families candidates are gathered on; null or empty means both.</summary>
        public AddressType[] AddressTypes { get; set; }
        /// <summary>When set, candidates are gathered on these addresses only (e.g. the Wi-Fi ones).</summary>
        public string[] LocalAddresses { get; set; }

        public ConnectionState State { get; private set; } = ConnectionState.New;
        public IceConnectionState IceConnectionState { get; private set; } = IceConnectionState.New;
        public SignallingState SignallingState { get; private set; } = SignallingState.New;
        public IceGatheringState GatheringState { get; private set; } = IceGatheringState.New;
        public IceRole IceRole { get; private set; } = IceRole.Controlling;

        public Future<SessionDescription> CreateOffer()
        {
            return Run(() =>
            {
                lock (_lock)
                {
                    EnsureOpen();
                    Initialize();
                    Gather();
                    if (_remoteDescription == null)
                    {
                        IceRole = IceRole.Controlling;
                    }
                    return new SessionDescription { Type = SessionDescriptionType.Offer, SdpMessage = Message.Parse(BuildOffer()) };
                }
            });
        }

        public Future<SessionDescription> CreateAnswer()
        {
            return Run(() =>
            {
                lock (_lock)
                {
                    EnsureOpen();
                    if (_remoteDescription?.Type != SessionDescriptionType.Offer || SignallingState != SignallingState.HaveRemoteOffer)
                    {
                        throw new InvalidOperationException("An answer needs a remote offer.");
                    }
                    Initialize();
                    Gather();
                    return new SessionDescription { Type = SessionDescriptionType.Answer, SdpMessage = Message.Parse(BuildAnswer(_remoteDescription.SdpMessage)) };
                }
            });
        }

        public Future<SessionDescription> SetLocalDescription(SessionDescription description)
        {
            return Run(() =>
            {
                lock (_lock)
                {
                    EnsureOpen();
                    var audio = description?.SdpMessage?.AudioDescription ?? throw new ArgumentException("The description has no audio section.");
                    var next = NextSignallingState(description.Type, true);
                    Initialize();
                    _localDescription = description;
                    if (description.Type == SessionDescriptionType.Answer)
                    {
                        ApplyNegotiation(audio, true);
                    }
                    Raise(OnLocalDescription, description);
                    SetSignallingState(next);
                    StartChecksIfReady();
                    return description;
                }
            });
        }

        public Future<SessionDescription> SetRemoteDescription(SessionDescription description)
        {
            var role = IceRole;
            if (description?.Type == SessionDescriptionType.Offer)
            {
                // Whoever receives the offer is the controlled agent. Set at once, so that a caller
                // can still change it before the description is applied.
                IceRole = IceRole.Controlled;
            }
            return Run(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        EnsureOpen();
                        var audio = description?.SdpMessage?.AudioDescription;
                        if (audio == null || audio.Port == 0)
                        {
                            throw new ArgumentException("The remote description has no audio section.");
                        }
                        var next = NextSignallingState(description.Type, false);
                        if (description.Type == SessionDescriptionType.Answer)
                        {
                            ApplyNegotiation(audio, false);
                        }
                        else if (!OfferedCodecs(audio).Any(c => AudioStream.Codecs.Any(o => AudioStream.SameCodec(o, c.format))))
                        {
                            throw new InvalidOperationException("The remote offer has no audio codec in common.");
                        }
                        Initialize();
                        _remoteDescription = description;
                        var index = Array.IndexOf(description.SdpMessage.MediaDescriptions, audio);
                        var mid = audio.GetMediaStreamIdentifierAttribute()?.Id ?? index.ToString(CultureInfo.InvariantCulture);
                        _remoteCandidates = RemoteCandidates(description.SdpMessage, audio);
                        foreach (var c in _remoteCandidates)
                        {
                            Raise(OnRemoteCandidate, new Candidate(c, mid, index));
                        }
                        Raise(OnRemoteDescription, description);
                        SetSignallingState(next);
                        StartChecksIfReady();
                        return description;
                    }
                    catch
                    {
                        IceRole = role;
                        throw;
                    }
                }
            });
        }

        public Future<ConnectionStats> GetStats()
        {
            var promise = new Promise<ConnectionStats>();
            ConnectionStats stats;
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                var codec = AudioStream.NegotiatedCodecs.FirstOrDefault();
                var codecStats = codec == null ? null : new CodecStats { Name = codec.Name };
                var direction = AudioStream.Direction;
                // These stats never count bytes or packets, and they always report a round-trip
                // time of -1 and a network quality of 1, because this stub carries no media.
                // WebRTC stacks derive such figures from the RTP and RTCP traffic.
                var media = new MediaStreamStats
                {
                    Timestamp = now,
                    Receiver = direction == StreamDirection.SendReceive || direction == StreamDirection.ReceiveOnly
                        ? new MediaReceiverStats { Id = "audio-receiver", Timestamp = now, Codec = codecStats }
                        : null,
                    Sender = direction == StreamDirection.SendReceive || direction == StreamDirection.SendOnly
                        ? new MediaSenderStats { Id = "audio-sender", Timestamp = now, Codec = codecStats, SynchronizationSource = AudioStream.SynchronizationSource, RoundTripTime = -1, NetworkQuality = 1 }
                        : null
                };
                var types = _selectedPair == null ? new string[0] : new[] { _selectedPair.Value.local.CandidateType, _selectedPair.Value.remote.CandidateType };
                stats = new ConnectionStats
                {
                    MediaStreams = new[] { media },
                    AudioStream = media,
                    IsHost = types.Length > 0 && types.All(t => t == "host"),
                    IsReflexive = types.Any(t => t == "srflx" || t == "prflx"),
                    IsRelayed = types.Any(t => t == "relay")
                };
            }
            promise.Resolve(stats);
            return promise;
        }

        public bool Close()
        {
            lock (_lock)
            {
                if (State == ConnectionState.Closing || State == ConnectionState.Closed)
                {
                    return false;
                }
                _checks?.Cancel();
                SetState(ConnectionState.Closing, StreamState.Closing);
                SetIceState(IceConnectionState.Closed);
                SetSignallingState(SignallingState.Closed);
                SetState(ConnectionState.Closed, StreamState.Closed);
                return true;
            }
        }

        #region negotiation

        private SignallingState NextSignallingState(SessionDescriptionType type, bool local)
        {
            var state = SignallingState;
            if (type == SessionDescriptionType.Offer)
            {
                if (state != SignallingState.New && state != SignallingState.Stable)
                {
                    throw new InvalidOperationException($"Cannot apply an offer in signalling state {state}.");
                }
                return local ? SignallingState.HaveLocalOffer : SignallingState.HaveRemoteOffer;
            }
            if (state != (local ? SignallingState.HaveRemoteOffer : SignallingState.HaveLocalOffer))
            {
                throw new InvalidOperationException($"Cannot apply an answer in signalling state {state}.");
            }
            return SignallingState.Stable;
        }

        /// <summary>
        /// Takes the codecs, telephone events and direction from the answer.
        /// </summary>
        private void ApplyNegotiation(MediaDescription answer, bool answerIsLocal)
        {
            var codecs = OfferedCodecs(answer)
                .Select(c => AudioStream.Codecs.FirstOrDefault(o => AudioStream.SameCodec(o, c.format)))
                .Where(c => c != null)
                .ToArray();
            if (codecs.Length == 0 || answer.Port == 0)
            {
                throw new InvalidOperationException("The answer accepts no audio codec.");
            }
            var direction = ParseDirection(answer);
            if (!answerIsLocal)
            {
                direction = Reverse(direction);
            }
            AudioStream.NegotiatedCodecs = codecs;
            AudioStream.TelephoneEventNegotiated = OfferedCodecs(answer).Any(c => c.isTelephoneEvent);
            AudioStream.SetDirection(direction);
        }

        private string BuildOffer()
        {
            var direction = AudioStream.LocalDirection;
            var codecs = AudioStream.Codecs.Select((c, i) => (IsOpus(c) ? 111 : StaticPayloadType(c) ?? 96 + i, c)).ToList();
            var sb = SessionHeader();
            AppendAudio(sb, "UDP/TLS/RTP/SAVPF", "0", direction, codecs, 101, "0-15", true, "actpass");
            _sessionVersion++;
            return sb.ToString();
        }

        private string BuildAnswer(Message offer)
        {
            var sb = SessionHeader();
            var audio = offer.AudioDescription;
            var media = offer.MediaDescriptions;
            for (var i = 0; i < media.Length; i++)
            {
                var m = media[i];
                var mid = m.GetMediaStreamIdentifierAttribute()?.Id;
                if (m != audio)
                {
                    // Only audio is taken; any other section is refused with port 0.
                    sb.Append("m=").Append(m.Media).Append(" 0 ").Append(m.Protocol).Append(' ').Append(string.Join(" ", m.Formats)).Append("\r\n");
                    if (mid != null)
                    {
                        sb.Append("a=mid:").Append(mid).Append("\r\n");
                    }
                    continue;
                }
                var offered = OfferedCodecs(m);
                var codecs = offered
                    .Where(c => !c.isTelephoneEvent)
                    .Select(c => (c.pt, local: AudioStream.Codecs.FirstOrDefault(o => AudioStream.SameCodec(o, c.format))))
                    .Where(c => c.local != null)
                    .Select(c => (c.pt, c.local))
                    .ToList();
                var telephoneEvent = offered.Where(c => c.isTelephoneEvent).Select(c => (int?)c.pt).FirstOrDefault();
                string telephoneEventFmtp = null;
                if (telephoneEvent != null)
                {
                    var prefix = telephoneEvent.Value.ToString(CultureInfo.InvariantCulture) + " ";
                    telephoneEventFmtp = m.GetAttributes("fmtp").Select(a => a.Value ?? string.Empty)
                        .FirstOrDefault(v => v.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length);
                }
                var direction = Intersect(AudioStream.LocalDirection, Reverse(ParseDirection(m)));
                var dtls = m.GetAttributeValue("fingerprint") != null || offer.SessionAttributes.Any(a => a.Name == "fingerprint");
                AppendAudio(sb, m.Protocol, mid ?? i.ToString(CultureInfo.InvariantCulture), direction, codecs,
                    telephoneEvent, telephoneEventFmtp, dtls, "active");
            }
            _sessionVersion++;
            return sb.ToString();
        }

        private StringBuilder SessionHeader()
        {
            var sb = new StringBuilder();
            sb.Append("v=0\r\n");
            sb.Append("o=- ").Append(_sessionId.ToString(CultureInfo.InvariantCulture)).Append(' ')
                .Append(_sessionVersion.ToString(CultureInfo.InvariantCulture)).Append(" IN IP4 127.0.0.1\r\n");
            sb.Append("s=-\r\n");
            sb.Append("t=0 0\r\n");
            return sb;
        }

        private void AppendAudio(StringBuilder sb, string protocol, string mid, StreamDirection direction,
            List<(int pt, AudioFormat format)> codecs, int? telephoneEventPt, string telephoneEventFmtp, bool dtls, string setup)
        {
            var defaultCandidate = _gathered.OrderByDescending(c => c.Priority).FirstOrDefault();
            var formats = codecs.Select(c => c.pt).Concat(telephoneEventPt == null ? new int[0] : new[] { telephoneEventPt.Value });
            sb.Append("m=audio ").Append(defaultCandidate?.Port ?? 9).Append(' ').Append(protocol).Append(' ')
                .Append(string.Join(" ", formats.Select(p => p.ToString(CultureInfo.InvariantCulture)))).Append("\r\n");
            sb.Append("c=").Append(ConnectionLine(defaultCandidate?.ConnectionAddress)).Append("\r\n");
            sb.Append("a=mid:").Append(mid).Append("\r\n");
            sb.Append("a=").Append(DirectionText(direction)).Append("\r\n");
            sb.Append("a=rtcp-mux\r\n");
            sb.Append("a=ice-ufrag:").Append(_iceUfrag).Append("\r\n");
            sb.Append("a=ice-pwd:").Append(_icePwd).Append("\r\n");
            if (dtls)
            {
                sb.Append("a=fingerprint:sha-256 ").Append(Fingerprint()).Append("\r\n");
                sb.Append("a=setup:").Append(setup).Append("\r\n");
            }
            foreach (var (pt, format) in codecs)
            {
                sb.Append("a=rtpmap:").Append(pt).Append(' ').Append(format.Name).Append('/').Append(format.ClockRate);
                if (format.ChannelCount > 1)
                {
                    sb.Append('/').Append(format.ChannelCount);
                }
                sb.Append("\r\n");
            }
            if (telephoneEventPt != null)
            {
                sb.Append("a=rtpmap:").Append(telephoneEventPt).Append(" telephone-event/8000\r\n");
                if (telephoneEventFmtp != null)
                {
                    sb.Append("a=fmtp:").Append(telephoneEventPt).Append(' ').Append(telephoneEventFmtp).Append("\r\n");
                }
            }
            sb.Append("a=ssrc:").Append(AudioStream.SynchronizationSource).Append(" cname:").Append(_cname).Append("\r\n");
            foreach (var c in _gathered)
            {
                sb.Append(c).Append("\r\n");
            }
        }

        /// <summary>
        /// The audio payload types of a section with what they are: from a=rtpmap, or the static
        /// types 0 (PCMU) and 8 (PCMA) when they have none.
        /// </summary>
        private static List<(int pt, AudioFormat format, bool isTelephoneEvent)> OfferedCodecs(MediaDescription m)
        {
            var rtpmaps = new Dictionary<int, string>();
            foreach (var a in m.GetAttributes("rtpmap"))
            {
                var value = a.Value ?? string.Empty;
                var space = value.IndexOf(' ');
                if (space > 0 && int.TryParse(value.Substring(0, space), NumberStyles.None, CultureInfo.InvariantCulture, out var pt))
                {
                    rtpmaps[pt] = value.Substring(space + 1).Trim();
                }
            }
            var result = new List<(int, AudioFormat, bool)>();
            foreach (var f in m.Formats)
            {
                if (!int.TryParse(f, NumberStyles.None, CultureInfo.InvariantCulture, out var pt))
                {
                    continue;
                }
                if (!rtpmaps.TryGetValue(pt, out var map))
                {
                    map = pt == 0 ? "PCMU/8000" : pt == 8 ? "PCMA/8000" : null;
                }
                var parts = map?.Split('/');
                if (parts == null || parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var rate) || rate <= 0)
                {
                    continue;
                }
                var channels = parts.Length > 2 && int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var ch) && ch > 0 ? ch : 1;
                var format = new AudioFormat(parts[0], rate, channels);
                result.Add((pt, format, string.Equals(parts[0], "telephone-event", StringComparison.OrdinalIgnoreCase)));
            }
            return result;
        }

        private static int? StaticPayloadType(AudioFormat format)
        {
            if (format.ClockRate != 8000 || format.ChannelCount != 1)
            {
                return null;
            }
            return string.Equals(format.Name, "PCMU", StringComparison.OrdinalIgnoreCase) ? 0
                : string.Equals(format.Name, "PCMA", StringComparison.OrdinalIgnoreCase) ? 8
                : (int?)null;
        }

        private static bool IsOpus(AudioFormat format) => string.Equals(format.Name, "opus", StringComparison.OrdinalIgnoreCase);

        private static StreamDirection ParseDirection(MediaDescription m)
        {
            if (m.GetAttributes("sendonly").Any()) return StreamDirection.SendOnly;
            if (m.GetAttributes("recvonly").Any()) return StreamDirection.ReceiveOnly;
            if (m.GetAttributes("inactive").Any()) return StreamDirection.Inactive;
            return StreamDirection.SendReceive;
        }

        private static StreamDirection Reverse(StreamDirection d)
        {
            return d == StreamDirection.SendOnly ? StreamDirection.ReceiveOnly
                : d == StreamDirection.ReceiveOnly ? StreamDirection.SendOnly
                : d;
        }

        private static StreamDirection Intersect(StreamDirection a, StreamDirection b)
        {
            var send = CanSend(a) && CanSend(b);
            var receive = CanReceive(a) && CanReceive(b);
            return send && receive ? StreamDirection.SendReceive
                : send ? StreamDirection.SendOnly
                : receive ? StreamDirection.ReceiveOnly
                : StreamDirection.Inactive;
        }

        private static bool CanSend(StreamDirection d) => d == StreamDirection.SendReceive || d == StreamDirection.SendOnly;
        private static bool CanReceive(StreamDirection d) => d == StreamDirection.SendReceive || d == StreamDirection.ReceiveOnly;

        private static string DirectionText(StreamDirection d)
        {
            return d == StreamDirection.SendOnly ? "sendonly"
                : d == StreamDirection.ReceiveOnly ? "recvonly"
                : d == StreamDirection.Inactive ? "inactive"
                : "sendrecv";
        }

        private static string ConnectionLine(string address)
        {
            if (address == null)
            {
                return "IN IP4 0.0.0.0";
            }
            return (address.Contains(':') ? "IN IP6 " : "IN IP4 ") + address;
        }

        /// <summary>
        /// The remote candidates of the audio section; a section without any stands for its
        /// connection address and port.
        /// </summary>
        private static CandidateAttribute[] RemoteCandidates(Message message, MediaDescription audio)
        {
            var candidates = audio.GetCandidateAttributes().OfType<CandidateAttribute>()
                .Where(c => c.ComponentId == 1 && string.Equals(c.Protocol, "udp", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (candidates.Length > 0)
            {
                return candidates;
            }
            var c = (audio.GetField('c') ?? message.GetField('c'))?.Split(' ');
            if (c == null || c.Length < 3 || !IPAddress.TryParse(c[2].Split('/')[0], out var address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any))
            {
                return candidates;
            }
            return new[] { new CandidateAttribute("0", 1, "udp", HostPriority(0), address.ToString(), audio.Port, "host") };
        }

        #endregion

        #region gathering and checks

        private void Initialize()
        {
            if (State == ConnectionState.New)
            {
                SetState(ConnectionState.Initializing, StreamState.Initializing);
            }
        }

        /// <summary>
        /// Host candidates, one per address of an allowed family: the given local addresses, or the
        /// machine's non-loopback addresses, or loopback when it has no other.
        /// </summary>
        private void Gather()
        {
            if (_gathered != null)
            {
                return;
            }
            _gathered = new List<CandidateAttribute>();
            SetGatheringState(IceGatheringState.Gathering);
            var types = AddressTypes == null || AddressTypes.Length == 0 ? new[] { AddressType.IPv4, AddressType.IPv6 } : AddressTypes;
            bool Allowed(IPAddress a) =>
                (a.AddressFamily == AddressFamily.InterNetwork && types.Contains(AddressType.IPv4))
                || (a.AddressFamily == AddressFamily.InterNetworkV6 && types.Contains(AddressType.IPv6));
            List<IPAddress> addresses;
            if (LocalAddresses != null && LocalAddresses.Length > 0)
            {
                addresses = LocalAddresses
                    .Select(s => IPAddress.TryParse(s, out var a) ? a : null)
                    .Where(a => a != null && Allowed(a))
                    .ToList();
            }
            else
            {
                var all = MachineAddresses().Where(Allowed).ToList();
                addresses = all.Where(a => !IPAddress.IsLoopback(a)).ToList();
                if (addresses.Count == 0)
                {
                    addresses = all.Where(IPAddress.IsLoopback).ToList();
                }
            }
            var ports = new HashSet<int>();
            var index = 0;
            foreach (var address in addresses.Distinct())
            {
                int port;
                do
                {
                    // The port is only drawn at random and no socket is bound to it, so nothing
                    // listens on a gathered candidate. An ICE agent takes its host candidates from
                    // sockets it has bound.
                    port = Random.Shared.Next(49152, 65536);
                }
                while (!ports.Add(port));
                var text = new IPAddress(address.GetAddressBytes()).ToString();
                var candidate = new CandidateAttribute(Foundation("host", text), 1, "udp", HostPriority(index++), text, port, "host", "generation 0");
                _gathered.Add(candidate);
                Raise(OnLocalCandidate, new Candidate(candidate, "0", 0));
            }
            SetGatheringState(IceGatheringState.Complete);
        }

        private static IEnumerable<IPAddress> MachineAddresses()
        {
            NetworkInterface[] nics;
            try
            {
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                yield break;
            }
            foreach (var nic in nics)
            {
                if (nic.OperationalStatus == OperationalStatus.Down)
                {
                    continue;
                }
                foreach (var u in nic.GetIPProperties().UnicastAddresses)
                {
                    if (!u.Address.IsIPv6Multicast)
                    {
                        yield return u.Address;
                    }
                }
            }
        }

        /// <summary>
        /// RFC 8445 priority of a host candidate of component 1; earlier addresses rank higher.
        /// </summary>
        private static long HostPriority(int index)
        {
            return (126L << 24) + ((long)Math.Max(0, 65535 - index) << 8) + (256 - 1);
        }

        private static string Foundation(string type, string address)
        {
            uint hash = 2166136261;
            foreach (var ch in type + "|udp|" + address)
            {
                hash = (hash ^ ch) * 16777619;
            }
            return hash.ToString(CultureInfo.InvariantCulture);
        }

        private void StartChecksIfReady()
        {
            if (SignallingState != SignallingState.Stable || IceConnectionState != IceConnectionState.New
                || _localDescription == null || _remoteDescription == null)
            {
                return;
            }
            var local = _localDescription.SdpMessage.AudioDescription.GetCandidateAttributes().OfType<CandidateAttribute>()
                .Where(c => c.ComponentId == 1 && string.Equals(c.Protocol, "udp", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            var pairs = (from l in local
                         from r in _remoteCandidates
                         where SameFamily(l.ConnectionAddress, r.ConnectionAddress)
                         orderby PairPriority(l, r) descending
                         select (l, r)).ToList();
            var checks = new CancellationTokenSource();
            _checks = checks;
            SetIceState(IceConnectionState.Checking);
            SetState(ConnectionState.Connecting, StreamState.Connecting);
            Task.Delay(CheckDuration).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    if (checks.IsCancellationRequested || State != ConnectionState.Connecting)
                    {
                        return;
                    }
                    if (pairs.Count > 0)
                    {
                        _selectedPair = pairs[0];
                        SetIceState(IceConnectionState.Connected);
                        SetState(ConnectionState.Connected, StreamState.Connected);
                    }
                    else
                    {
                        Log.Warn("No candidate pair of one address family: ICE failed.");
                        SetIceState(IceConnectionState.Failed);
                        SetState(ConnectionState.Failing, StreamState.Failing);
                        SetState(ConnectionState.Failed, StreamState.Failed);
                    }
                }
            }, TaskScheduler.Default);
        }

        private long PairPriority(CandidateAttribute local, CandidateAttribute remote)
        {
            var g = IceRole == IceRole.Controlling ? local.Priority : remote.Priority;
            var d = IceRole == IceRole.Controlling ? remote.Priority : local.Priority;
            return (Math.Min(g, d) << 32) + 2 * Math.Max(g, d) + (g > d ? 1 : 0);
        }

        private static bool SameFamily(string a, string b)
        {
            return IPAddress.TryParse(a, out var x) && IPAddress.TryParse(b, out var y) && x.AddressFamily == y.AddressFamily;
        }

        #endregion

        #region state

        private void EnsureOpen()
        {
            if (State == ConnectionState.Closing || State == ConnectionState.Closed || State == ConnectionState.Failed)
            {
                throw new InvalidOperationException($"The connection is {State}.");
            }
        }

        private void SetState(ConnectionState state, StreamState streamState)
        {
            if (State != state)
            {
                State = state;
                Raise(OnStateChange);
            }
            AudioStream.SetState(streamState);
        }

        private void SetIceState(IceConnectionState state)
        {
            if (IceConnectionState != state)
            {
                IceConnectionState = state;
                Raise(OnIceConnectionStateChange);
            }
        }

        private void SetSignallingState(SignallingState state)
        {
            if (SignallingState != state)
            {
                SignallingState = state;
                Raise(OnSignallingStateChange);
            }
        }

        private void SetGatheringState(IceGatheringState state)
        {
            if (GatheringState != state)
            {
                GatheringState = state;
                Raise(OnGatheringStateChange);
            }
        }

        private void Raise(Action<Connection> handler)
        {
            Stream.Raise(handler, this);
        }

        private void Raise<T>(Action<Connection, T> handler, T arg)
        {
            try
            {
                handler?.Invoke(this, arg);
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception in a connection event handler.", ex);
            }
        }

        /// <summary>
        /// Runs the operation on the thread pool; the future resolves with its result or rejects
        /// with its exception.
        /// </summary>
        private static Future<T> Run<T>(Func<T> operation)
        {
            var promise = new Promise<T>();
            Task.Run(() =>
            {
                T result;
                try
                {
                    result = operation();
                }
                catch (Exception ex)
                {
                    promise.Reject(ex);
                    return;
                }
                promise.Resolve(result);
            });
            return promise;
        }

        private string Fingerprint()
        {
            if (_fingerprint == null)
            {
                // The self-signed certificate is made only so that its SHA-256 fingerprint can go
                // into the SDP, and it is then disposed. No DTLS handshake ever uses it here. In
                // WebRTC (RFC 5763) the media keys come from a DTLS handshake in which each side
                // proves the certificate behind its fingerprint.
                using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var request = new CertificateRequest("CN=IceLink", key, HashAlgorithmName.SHA256);
                using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
                _fingerprint = string.Join(":", SHA256.HashData(certificate.RawData).Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
            }
            return _fingerprint;
        }

        private static string RandomToken(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            var bytes = RandomNumberGenerator.GetBytes(length);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        #endregion
    }
}
