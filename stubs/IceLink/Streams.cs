// Stand-in for the WebRTC media library's streams and RTP/RTCP types (FM.IceLink), written from the app's calls; no media flows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FM.IceLink
{
    /// <summary>
    /// Same order and values as a connection's lifecycle.
    /// </summary>
    public enum StreamState
    {
        New = 1,
        Initializing = 2,
        Connecting = 3,
        Connected = 4,
        Failing = 5,
        Failed = 6,
        Closing = 7,
        Closed = 8
    }

    public enum StreamDirection
    {
        Inactive,
        SendOnly,
        ReceiveOnly,
        SendReceive
    }

    public abstract class Stream
    {
        private readonly object _lock = new object();
        private StreamState _state = StreamState.New;
        private StreamDirection _direction;
        private bool _disabled;

        protected Stream(StreamDirection direction)
        {
            _direction = direction;
        }

        public event Action OnStateChange;
        public event Action OnDirectionChange;
        public event Action OnDisabledChange;

        public StreamState State => _state;
        public StreamDirection Direction => _direction;
        public bool Disabled => _disabled;

        internal void SetState(StreamState state)
        {
            lock (_lock)
            {
                if (_state == state)
                {
                    return;
                }
                _state = state;
            }
            Raise(OnStateChange);
        }

        internal void SetDirection(StreamDirection direction)
        {
            lock (_lock)
            {
                if (_direction == direction)
                {
                    return;
                }
                _direction = direction;
            }
            Raise(OnDirectionChange);
        }

        internal void SetDisabled(bool disabled)
        {
            lock (_lock)
            {
                if (_disabled == disabled)
                {
                    return;
                }
                _disabled = disabled;
            }
            Raise(OnDisabledChange);
        }

        internal static void Raise(Action handler)
        {
            try
            {
                handler?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception in a stream event handler.", ex);
            }
        }

        internal static void Raise<T>(Action<T> handler, T arg)
        {
            try
            {
                handler?.Invoke(arg);
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception in a stream event handler.", ex);
            }
        }
    }

    /// <summary>
    /// A data channel stream. This stand-in negotiates audio only, so a connection never has one.
    /// </summary>
    public class DataStream : Stream
    {
        internal DataStream()
            : base(StreamDirection.SendReceive)
        {
        }
    }

    /// <summary>
    /// The audio stream of a connection. Its codecs are those the local media can encode and the
    /// remote media can decode; its direction follows which of the two is given.
    /// </summary>
    public class AudioStream : Stream
    {
        public AudioStream(LocalMedia localMedia, RemoteMedia remoteMedia)
            : base(localMedia != null && remoteMedia != null ? StreamDirection.SendReceive
                : localMedia != null ? StreamDirection.SendOnly : StreamDirection.ReceiveOnly)
        {
            if (localMedia == null && remoteMedia == null)
            {
                throw new ArgumentException("An audio stream needs a local media, a remote media or both.");
            }
            LocalMedia = localMedia;
            RemoteMedia = remoteMedia;
            var encoders = localMedia?.AudioEncoders.Select(e => e.OutputFormat).ToList();
            var decoders = remoteMedia?.AudioDecoders.Select(d => d.InputFormat).ToList();
            var formats = encoders == null ? decoders
                : decoders == null ? encoders
                : encoders.Where(e => decoders.Any(d => SameCodec(e, d))).ToList();
            Codecs = formats.ToArray();
            LocalDirection = Direction;
            SynchronizationSource = Random.Shared.NextInt64(1, uint.MaxValue);
        }

        // Frame, control-frame and receive events would be raised by media; none flows here.
#pragma warning disable CS0067
        public event Action<AudioFrame> OnReceiveFrame;
        public event Action<AudioFrame> OnSendFrame;
        public event Action<MediaControlFrame[]> OnRaiseControlFrames;
        public event Action<MediaControlFrame[]> OnProcessControlFrames;
        public event Action<MediaControlFrame[]> OnRaiseControlFrameResponses;
        public event Action<MediaControlFrame[]> OnProcessControlFrameResponses;
        public event Action<MediaControlFrame> OnDiscardOutboundControlFrame;
        public event Action<BitrateNotification> OnDiscardBitrateNotification;
        public event Action<BitrateRequest> OnDiscardBitrateRequest;
        public event Action<Dtmf.Tone[]> OnDiscardOutboundDtmfTones;
        public event Action<EncodingInfo> OnLocalEncodingEnabled;
        public event Action<EncodingInfo> OnLocalEncodingDisabled;
        public event Action<SynchronizeContext> OnMasterSynchronizeContextReady;
        public event Action OnPausedChange;
        public event Action<Dtmf.Tone> OnReceiveDtmfTone;
        public event Action<Dtmf.Tone> OnReceiveDtmfToneChange;
        public event Action<Dtmf.Tone> OnSendDtmfTone;
        public event Action<Dtmf.Tone> OnSendDtmfToneChange;
#pragma warning restore CS0067

        /// <summary>When set, no audio would be sent; the negotiated direction is unchanged.</summary>
        public bool InputMuted { get; set; }

        internal LocalMedia LocalMedia { get; }
        internal RemoteMedia RemoteMedia { get; }
        /// <summary>The codecs this stream can use, in order of preference.</summary>
        internal AudioFormat[] Codecs { get; }
        internal StreamDirection LocalDirection { get; }
        internal long SynchronizationSource { get; }
        /// <summary>The codecs agreed with the remote side; the first one is in use.</summary>
        internal AudioFormat[] NegotiatedCodecs { get; set; } = new AudioFormat[0];
        internal bool TelephoneEventNegotiated { get; set; }

        /// <summary>
        /// Queues the tones for sending as telephone events. False when the stream is not connected,
        /// does not send, or telephone events were not agreed.
        /// </summary>
        public bool InsertDtmfTones(Dtmf.Tone[] tones)
        {
            if (tones == null || tones.Length == 0)
            {
                return false;
            }
            if (State != StreamState.Connected || !TelephoneEventNegotiated
                || (Direction != StreamDirection.SendReceive && Direction != StreamDirection.SendOnly))
            {
                Raise(OnDiscardOutboundDtmfTones, tones);
                return false;
            }
            // This stub raises OnSendDtmfTone for every tone at once, sends no packets and never
            // raises OnSendDtmfToneChange. A real RFC 4733 sender instead transmits each tone as
            // telephone-event packets over the tone's duration.
            foreach (var tone in tones)
            {
                Raise(OnSendDtmfTone, tone);
            }
            return true;
        }

        internal static bool SameCodec(AudioFormat a, AudioFormat b)
        {
            return string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) && a.ClockRate == b.ClockRate;
        }
    }

    public class MediaControlFrame
    {
        public int PayloadType { get; set; }
    }

    public class ReportBlock
    {
        public long SynchronizationSource { get; set; }
        public double PercentLost { get; set; }
        public long ExtendedHighestSequenceNumberReceived { get; set; }
        public long LastSenderReportTimestamp { get; set; }
        public long DelaySinceLastSenderReport { get; set; }
    }

    public class ReportControlFrame : MediaControlFrame
    {
        public ReportBlock[] ReportBlocks { get; set; } = new ReportBlock[0];
    }

    public class BitrateNotification
    {
    }

    public class BitrateRequest
    {
    }

    public class EncodingInfo
    {
    }

    public class SynchronizeContext
    {
    }

    /// <summary>
    /// DTMF (RFC 4733 telephone events).
    /// </summary>
    public static class Dtmf
    {
        /// <summary>
        /// A DTMF tone (0-9, *, #, A-D) and its duration in milliseconds.
        /// </summary>
        public class Tone
        {
            private const string Valid = "0123456789*#ABCD";

            public Tone(string value, int duration = 100)
            {
                if (string.IsNullOrEmpty(value) || value.Length != 1 || Valid.IndexOf(char.ToUpperInvariant(value[0])) < 0)
                {
                    throw new ArgumentException($"Invalid DTMF tone '{value}'.", nameof(value));
                }
                Value = value.ToUpperInvariant();
                Duration = duration;
            }

            public string Value { get; }
            public int Duration { get; }

            public static Tone[] FromToneString(string toneString)
            {
                var tones = new List<Tone>();
                foreach (var c in toneString ?? string.Empty)
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        tones.Add(new Tone(c.ToString()));
                    }
                }
                return tones.ToArray();
            }

            public override string ToString() => Value;
        }
    }
}
