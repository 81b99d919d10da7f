// Stand-in for the WebRTC media library's audio pipeline (FM.IceLink), written from the app's calls; frames pass through plainly, no signal processing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FM.IceLink
{
    public class AudioConfig
    {
        public AudioConfig(int clockRate, int channelCount)
        {
            if (clockRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(clockRate));
            }
            if (channelCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channelCount));
            }
            ClockRate = clockRate;
            ChannelCount = channelCount;
        }

        public int ClockRate { get; }
        public int ChannelCount { get; }
    }

    /// <summary>
    /// An audio config with the name of its encoding.
    /// </summary>
    public class AudioFormat : AudioConfig
    {
        internal AudioFormat(string name, int clockRate, int channelCount)
            : base(clockRate, channelCount)
        {
            Name = name;
        }

        internal string Name { get; }
        public bool LittleEndian { get; set; }
    }

    public class VideoFormat
    {
        internal VideoFormat(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public class DataBuffer
    {
        private DataBuffer(byte[] data, int index, int length)
        {
            Data = data;
            Index = index;
            Length = length;
        }

        public byte[] Data { get; }
        public int Index { get; }
        public int Length { get; }
        public bool LittleEndian { get; set; }

        public static DataBuffer Wrap(byte[] data, int index, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (index < 0 || length < 0 || index + length > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            return new DataBuffer(data, index, length);
        }
    }

    public class AudioBuffer
    {
        public AudioBuffer(DataBuffer dataBuffer, AudioFormat format)
        {
            DataBuffer = dataBuffer;
            Format = format;
        }

        public DataBuffer DataBuffer { get; }
        public AudioFormat Format { get; }
    }

    public class AudioFrame
    {
        public AudioFrame(double duration, AudioBuffer buffer)
        {
            Duration = duration;
            Buffer = buffer;
        }

        /// <summary>Duration in milliseconds.</summary>
        internal double Duration { get; }
        internal AudioBuffer Buffer { get; }
        public long SystemTimestamp { get; set; } = -1;
        public long RtpSequenceNumber { get; set; } = -1;
    }

    /// <summary>
    /// Something that raises audio frames that sinks and pipes can take as input.
    /// </summary>
    public interface IAudioOutput
    {
        AudioConfig Config { get; }
        event Action<AudioFrame> OnRaiseFrame;
    }

    public class SourceInput
    {
    }

    /// <summary>
    /// A producer of audio frames, such as a microphone.
    /// </summary>
    public abstract class AudioSource : IAudioOutput
    {
        protected AudioSource(AudioFormat outputFormat)
        {
            OutputFormat = outputFormat ?? throw new ArgumentNullException(nameof(outputFormat));
        }

        public event Action<AudioFrame> OnRaiseFrame;

        public AudioFormat OutputFormat { get; }
        public AudioConfig Config => OutputFormat;
        public abstract string Label { get; }
        public bool ForceTimestampReset { get; set; }
        public bool OutputSynchronizable { get; protected set; }

        public abstract Future<SourceInput[]> GetInputs();

        public virtual Future<object> Start() => DoStart();

        public virtual Future<object> Stop() => DoStop();

        public void Destroy() => DoDestroy();

        protected abstract Future<object> DoStart();

        protected abstract Future<object> DoStop();

        protected virtual void DoDestroy()
        {
        }

        /// <summary>
        /// Milliseconds of 16-bit audio in the given number of bytes.
        /// </summary>
        protected double CalculateDuration(int byteLength)
        {
            return byteLength * 1000.0 / (OutputFormat.ClockRate * OutputFormat.ChannelCount * 2);
        }

        protected void RaiseFrame(AudioFrame frame)
        {
            OnRaiseFrame?.Invoke(frame);
        }
    }

    /// <summary>
    /// A consumer of audio frames, such as a speaker.
    /// </summary>
    public abstract class AudioSink
    {
        private readonly List<IAudioOutput> _inputs = new List<IAudioOutput>();

        protected AudioSink(AudioFormat inputFormat)
        {
            InputFormat = inputFormat ?? throw new ArgumentNullException(nameof(inputFormat));
        }

        public AudioFormat InputFormat { get; }
        public abstract string Label { get; }

        public void AddInput(IAudioOutput input)
        {
            lock (_inputs)
            {
                _inputs.Add(input);
            }
            input.OnRaiseFrame += ProcessFrame;
        }

        public void AddInputs(IAudioOutput[] inputs)
        {
            foreach (var input in inputs)
            {
                AddInput(input);
            }
        }

        internal void ProcessFrame(AudioFrame frame)
        {
            DoProcessFrame(frame, frame.Buffer);
        }

        public void Destroy()
        {
            lock (_inputs)
            {
                foreach (var input in _inputs)
                {
                    input.OnRaiseFrame -= ProcessFrame;
                }
                _inputs.Clear();
            }
            DoDestroy();
        }

        protected abstract void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer);

        protected virtual void DoDestroy()
        {
        }
    }

    /// <summary>
    /// A stage between an audio output and its consumers. Frames pass through unchanged.
    /// </summary>
    public abstract class AudioPipe : IAudioOutput
    {
        protected AudioPipe(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
        }

        public event Action<AudioFrame> OnRaiseFrame;

        internal AudioFormat InputFormat { get; }
        internal AudioFormat OutputFormat { get; }
        public AudioConfig Config => OutputFormat;

        internal void AddInput(IAudioOutput input)
        {
            input.OnRaiseFrame += ProcessFrame;
        }

        internal void ProcessFrame(AudioFrame frame)
        {
            DoProcessFrame(frame, frame.Buffer);
        }

        internal void ProcessControlFrames(MediaControlFrame[] controlFrames)
        {
            DoProcessControlFrames(controlFrames);
        }

        /// <summary>
        /// In this stub the same frame object, with its own buffer and that buffer's format, goes
        /// to every handler, so a frame leaving an encoder or decoder still holds the bytes and
        /// AudioFormat it came in with, not data in this pipe's OutputFormat. A real encoder or
        /// decoder raises frames in its output encoding.
        /// </summary>
        protected virtual void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer)
        {
            OnRaiseFrame?.Invoke(frame);
        }

        protected virtual void DoProcessControlFrames(MediaControlFrame[] controlFrames)
        {
        }
    }

    public abstract class AudioEncoder : AudioPipe
    {
        /// <summary>
        /// Only the formats are set here, with no encoding step, so the frames that follow a source
        /// through this pipe keep the source's PCM buffer even though OutputFormat names the codec.
        /// </summary>
        protected AudioEncoder(AudioConfig config, string encodingName)
            : base(new Pcm.Format(config), new AudioFormat(encodingName, config.ClockRate, config.ChannelCount))
        {
        }
    }

    public abstract class AudioDecoder : AudioPipe
    {
        protected AudioDecoder(AudioConfig config, string encodingName)
            : base(new AudioFormat(encodingName, config.ClockRate, config.ChannelCount), new Pcm.Format(config))
        {
        }
    }

    /// <summary>
    /// The echo canceller stage of a local media.
    /// </summary>
    public abstract class AecPipe : AudioPipe
    {
        protected AecPipe(AudioConfig config)
            : base(new Pcm.Format(config), new Pcm.Format(config))
        {
        }
    }

    /// <summary>
    /// Shared echo-cancellation state: the processor and the output mixer sink, created once when
    /// the first local media that uses this context is initialized.
    /// </summary>
    public abstract class AecContext
    {
        private readonly object _lock = new object();

        internal AecPipe Processor { get; private set; }
        internal AudioSink OutputMixerSink { get; private set; }

        protected abstract AecPipe CreateProcessor();

        protected abstract AudioSink CreateOutputMixerSink(AudioConfig config);

        internal AecPipe EnsureCreated(AudioConfig config)
        {
            lock (_lock)
            {
                if (Processor == null)
                {
                    Processor = CreateProcessor();
                    OutputMixerSink = CreateOutputMixerSink(config);
                }
                return Processor;
            }
        }

        public void Destroy()
        {
            lock (_lock)
            {
                OutputMixerSink?.Destroy();
                OutputMixerSink = null;
                Processor = null;
            }
        }
    }

    public abstract class VideoSource
    {
    }

    public abstract class VideoSink
    {
    }

    public abstract class ViewSink<TView> : VideoSink
    {
    }

    public abstract class VideoPipe
    {
    }

    public abstract class VideoEncoder : VideoPipe
    {
    }

    public abstract class VideoDecoder : VideoPipe
    {
    }

    /// <summary>
    /// The send side of a connection: an audio source and the encoders it feeds. A stream offers the
    /// codecs whose encoders exist.
    /// </summary>
    public abstract class LocalMedia
    {
        protected LocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
        {
            DisableAudio = disableAudio;
            DisableVideo = disableVideo;
            AecContext = aecContext;
        }

        public AecContext AecContext { get; }
        internal bool DisableAudio { get; }
        internal bool DisableVideo { get; }
        internal AudioSource AudioSource { get; set; }
        internal List<AudioEncoder> AudioEncoders { get; } = new List<AudioEncoder>();

        public virtual void Destroy()
        {
            AudioSource?.Destroy();
        }
    }

    public abstract class RtcLocalMedia<TView> : LocalMedia
    {
        protected RtcLocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
            : base(disableAudio, disableVideo, aecContext)
        {
        }

        protected bool Initialize()
        {
            if (!DisableAudio)
            {
                var sourceConfig = new AudioConfig(48000, 2);
                AudioSource = CreateAudioSource(sourceConfig);
                IAudioOutput output = AudioSource;
                if (AudioSource != null)
                {
                    CreateAudioRecorder(AudioSource.OutputFormat)?.AddInput(AudioSource);
                    var aec = AecContext?.EnsureCreated(sourceConfig);
                    if (aec != null)
                    {
                        aec.AddInput(AudioSource);
                        output = aec;
                    }
                }
                foreach (var encoder in new[]
                {
                    CreateOpusEncoder(new AudioConfig(48000, 2)),
                    CreatePcmuEncoder(new AudioConfig(8000, 1)),
                    CreatePcmaEncoder(new AudioConfig(8000, 1))
                })
                {
                    if (encoder != null)
                    {
                        if (output != null)
                        {
                            encoder.AddInput(output);
                        }
                        AudioEncoders.Add(encoder);
                    }
                }
            }
            if (!DisableVideo)
            {
                // Video is not negotiated by this stand-in; the parts are only built.
                CreateVideoSource();
                CreateViewSink();
                CreateVideoRecorder(new VideoFormat("I420"));
                CreateImageConverter(new VideoFormat("I420"));
                CreateH264Encoder();
                CreateVp8Encoder();
                CreateVp9Encoder();
            }
            return true;
        }

        protected abstract AudioSource CreateAudioSource(AudioConfig config);
        protected virtual AudioSink CreateAudioRecorder(AudioFormat inputFormat) => null;
        protected virtual AudioEncoder CreateOpusEncoder(AudioConfig config) => null;
        protected virtual AudioEncoder CreatePcmuEncoder(AudioConfig config) => null;
        protected virtual AudioEncoder CreatePcmaEncoder(AudioConfig config) => null;
        protected virtual VideoSource CreateVideoSource() => null;
        protected virtual ViewSink<TView> CreateViewSink() => null;
        protected virtual VideoSink CreateVideoRecorder(VideoFormat inputFormat) => null;
        protected virtual VideoPipe CreateImageConverter(VideoFormat outputFormat) => null;
        protected virtual VideoEncoder CreateH264Encoder() => null;
        protected virtual VideoEncoder CreateVp8Encoder() => null;
        protected virtual VideoEncoder CreateVp9Encoder() => null;
    }

    /// <summary>
    /// The receive side of a connection: the decoders and the sink they feed. A stream accepts the
    /// codecs whose decoders exist.
    /// </summary>
    public abstract class RemoteMedia
    {
        protected RemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
        {
            DisableAudio = disableAudio;
            DisableVideo = disableVideo;
            AecContext = aecContext;
        }

        public AecContext AecContext { get; }
        internal bool DisableAudio { get; }
        internal bool DisableVideo { get; }
        internal AudioSink AudioSink { get; set; }
        internal List<AudioDecoder> AudioDecoders { get; } = new List<AudioDecoder>();

        public virtual void Destroy()
        {
            AudioSink?.Destroy();
        }
    }

    public abstract class RtcRemoteMedia<TView> : RemoteMedia
    {
        protected RtcRemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
            : base(disableAudio, disableVideo, aecContext)
        {
        }

        protected bool Initialize()
        {
            if (!DisableAudio)
            {
                AudioSink = CreateAudioSink(new AudioConfig(48000, 2));
                foreach (var decoder in new[]
                {
                    CreateOpusDecoder(new AudioConfig(48000, 2)),
                    CreatePcmuDecoder(new AudioConfig(8000, 1)),
                    CreatePcmaDecoder(new AudioConfig(8000, 1))
                })
                {
                    if (decoder != null)
                    {
                        AudioSink?.AddInput(decoder);
                        AudioDecoders.Add(decoder);
                    }
                }
                if (AudioSink != null)
                {
                    CreateAudioRecorder(AudioSink.InputFormat);
                }
            }
            if (!DisableVideo)
            {
                // Video is not negotiated by this stand-in; the parts are only built.
                CreateViewSink();
                CreateVideoRecorder(new VideoFormat("I420"));
                CreateImageConverter(new VideoFormat("I420"));
                CreateH264Decoder();
                CreateVp8Decoder();
                CreateVp9Decoder();
            }
            return true;
        }

        protected abstract AudioSink CreateAudioSink(AudioConfig config);
        protected virtual AudioSink CreateAudioRecorder(AudioFormat inputFormat) => null;
        protected virtual AudioDecoder CreateOpusDecoder(AudioConfig config) => null;
        protected virtual AudioDecoder CreatePcmuDecoder(AudioConfig config) => null;
        protected virtual AudioDecoder CreatePcmaDecoder(AudioConfig config) => null;
        protected virtual ViewSink<TView> CreateViewSink() => null;
        protected virtual VideoSink CreateVideoRecorder(VideoFormat inputFormat) => null;
        protected virtual VideoPipe CreateImageConverter(VideoFormat outputFormat) => null;
        protected virtual VideoDecoder CreateH264Decoder() => null;
        protected virtual VideoDecoder CreateVp8Decoder() => null;
        protected virtual VideoDecoder CreateVp9Decoder() => null;
    }

    public enum LayoutScale
    {
        Contain,
        Cover,
        Stretch
    }

    /// <summary>
    /// Where a frame of one size is drawn inside a container of another.
    /// </summary>
    public class LayoutFrame
    {
        internal LayoutFrame(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Contain fits the whole frame inside the container, Cover fills the container and crops,
        /// Stretch fills the container ignoring the aspect ratio. The result is centred.
        /// </summary>
        public static LayoutFrame GetScaledFrame(LayoutScale scale, int containerWidth, int containerHeight, int frameWidth, int frameHeight)
        {
            if (scale == LayoutScale.Stretch || frameWidth <= 0 || frameHeight <= 0)
            {
                return new LayoutFrame(0, 0, containerWidth, containerHeight);
            }
            var scaleX = (double)containerWidth / frameWidth;
            var scaleY = (double)containerHeight / frameHeight;
            var factor = scale == LayoutScale.Cover ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
            var width = (int)Math.Round(frameWidth * factor);
            var height = (int)Math.Round(frameHeight * factor);
            return new LayoutFrame((containerWidth - width) / 2, (containerHeight - height) / 2, width, height);
        }
    }
}

namespace FM.IceLink.Pcm
{
    /// <summary>
    /// 16-bit little-endian PCM of the given clock rate and channel count.
    /// </summary>
    public class Format : AudioFormat
    {
        public Format(AudioConfig config)
            : base("PCM", config.ClockRate, config.ChannelCount)
        {
            LittleEndian = true;
        }
    }
}

namespace FM.IceLink.Pcma
{
    public class Encoder : AudioEncoder
    {
        public Encoder(AudioConfig config) : base(config, "PCMA") { }
    }

    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config) : base(config, "PCMA") { }
    }
}

namespace FM.IceLink.Pcmu
{
    public class Encoder : AudioEncoder
    {
        public Encoder(AudioConfig config) : base(config, "PCMU") { }
    }

    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config) : base(config, "PCMU") { }
    }
}

namespace FM.IceLink.Opus
{
    public class EncoderConfig
    {
        public bool ForwardErrorCorrection { get; set; }
        public int PacketLossPercent { get; set; }

        internal EncoderConfig Clone() => (EncoderConfig)MemberwiseClone();
    }

    public class Encoder : AudioEncoder
    {
        private EncoderConfig _config = new EncoderConfig();

        public Encoder(AudioConfig config) : base(config, "opus") { }

        /// <summary>A copy of the current settings; change it and apply it with SetCodecConfig.</summary>
        public EncoderConfig CodecConfig => _config.Clone();

        public bool StaticOutputBitrate { get; set; }
        public bool DisableFec { get; set; }

        /// <summary>Applies the settings; 0 on success, -1 when a value is out of range.</summary>
        public int SetCodecConfig(EncoderConfig config)
        {
            if (config == null || config.PacketLossPercent < 0 || config.PacketLossPercent > 100)
            {
                return -1;
            }
            _config = config.Clone();
            return 0;
        }
    }

    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config) : base(config, "opus") { }
    }
}

namespace FM.IceLink.AudioProcessing
{
    /// <summary>
    /// Echo canceller for the given config and echo tail in milliseconds. Frames pass through
    /// unchanged.
    /// </summary>
    public class AecProcessor : AecPipe
    {
        public AecProcessor(AudioConfig config, int tailLength)
            : base(config)
        {
            TailLength = tailLength;
        }

        public int TailLength { get; }
    }
}
