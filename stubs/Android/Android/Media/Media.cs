// Stand-in for Android.Media's audio I/O (AudioTrack, AudioRecord, AudioFormat, ToneGenerator, MediaPlayer): a recorder gives silence at its rate, a track accepts writes and plays them out at its rate, players and tones are recorded.
using System;
using System.Diagnostics;
using System.Threading;

namespace Android.Media
{
	[Flags] public enum ChannelIn { Default = 1, Mono = 16, Stereo = 12 }
	[Flags] public enum ChannelOut { Default = 1, Mono = 4, Stereo = 12 }
	public enum Encoding { Default = 1, Pcm16bit = 2, Pcm8bit = 3, PcmFloat = 4 }
	public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }
	public enum State { Uninitialized = 0, Initialized = 1 }
	public enum AudioTrackState { Uninitialized = 0, Initialized = 1, NoStaticData = 2 }
	public enum AudioTrackMode { Static = 0, Stream = 1 }
	public enum AudioTrackPerformanceMode { None = 0, LowLatency = 1, PowerSaving = 2 }
	public enum WriteMode { Blocking = 0, NonBlocking = 1 }
	public enum AudioTimebase { Monotonic = 0, Boottime = 1 }
	public enum Tone { Dtmf0 = 0, Dtmf1, Dtmf2, Dtmf3, Dtmf4, Dtmf5, Dtmf6, Dtmf7, Dtmf8, Dtmf9, DtmfS, DtmfP, DtmfA, DtmfB, DtmfC, DtmfD }

	/// <summary>The stand-in's view of the audio hardware: bytes per millisecond and the minimum buffer of 20 ms.</summary>
	static class AudioHardware
	{
		internal static int BytesPerMs(int sampleRate, int channels) => Math.Max(1, sampleRate * channels * 2 / 1000);
		internal static int Channels(ChannelOut c) => c == ChannelOut.Stereo ? 2 : 1;
		internal static int Channels(ChannelIn c) => c == ChannelIn.Stereo ? 2 : 1;
		/// <summary>
		/// Only 16-bit PCM between 4000 and 192000 Hz gets a size, always 20 ms worth; Android also
		/// sizes 8-bit and float and takes the size from the device. Example: 48000 Hz mono gives
		/// 96 bytes per ms, so 1920 bytes.
		/// </summary>
		internal static int MinBuffer(int sampleRate, int channels, Encoding encoding) => encoding == Encoding.Pcm16bit && sampleRate >= 4000 && sampleRate <= 192000 ? 20 * BytesPerMs(sampleRate, channels) : -2;
		static int sessions;
		internal static int NewSession() => Interlocked.Increment(ref sessions);
	}

	public class AudioTimestamp : Java.Lang.Object
	{
		public long FramePosition { get; set; }
		public long NanoTime { get; set; }
	}

	public class AudioFormat : Java.Lang.Object
	{
		public Encoding Encoding { get; private set; } = Encoding.Pcm16bit;
		public int SampleRate { get; private set; } = 48000;
		public ChannelOut ChannelMask { get; private set; } = ChannelOut.Mono;

		public class Builder : Java.Lang.Object
		{
			readonly AudioFormat f = new AudioFormat();
			public Builder SetEncoding(Encoding encoding) { f.Encoding = encoding; return this; }
			public Builder SetSampleRate(int sampleRate) { f.SampleRate = sampleRate; return this; }
			public Builder SetChannelMask(ChannelOut channelMask) { f.ChannelMask = channelMask; return this; }
			public AudioFormat Build() => f;
		}
	}

	public class PlaybackParams : Java.Lang.Object
	{
		public float Speed { get; private set; } = 1.0f;
		public PlaybackParams SetSpeed(float speed) { Speed = speed; return this; }
	}

	/// <summary>A playback track: writes go into its buffer, which drains at the track's rate while it plays.</summary>
	public class AudioTrack : Java.Lang.Object
	{
		readonly object gate = new object();
		readonly int bytesPerFrame;
		readonly Stopwatch clock = new Stopwatch();
		long framesWritten, framesPlayedBefore;
		bool playing, released;

		/// <summary>
		/// Stream type and mode are ignored, so a static-mode track acts as a streaming one;
		/// Android starts such a track in NoStaticData.
		/// </summary>
		public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
			: this(sampleRateInHz, AudioHardware.Channels(channelConfig), audioFormat, bufferSizeInBytes) { }

		AudioTrack(int sampleRate, int channels, Encoding encoding, int bufferSizeInBytes)
		{
			SampleRate = sampleRate;
			bytesPerFrame = channels * 2;
			var ok = AudioHardware.MinBuffer(sampleRate, channels, encoding) > 0 && bufferSizeInBytes > 0;
			State = ok ? AudioTrackState.Initialized : AudioTrackState.Uninitialized;
			BufferCapacityInFrames = ok ? bufferSizeInBytes / bytesPerFrame : 0;
			BufferSizeInFrames = BufferCapacityInFrames;
			AudioSessionId = AudioHardware.NewSession();
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat) => AudioHardware.MinBuffer(sampleRateInHz, AudioHardware.Channels(channelConfig), audioFormat);

		public int SampleRate { get; }
		public AudioTrackState State { get; private set; }
		public int AudioSessionId { get; }
		public int BufferCapacityInFrames { get; }
		public int BufferSizeInFrames { get; private set; }
		public int StartThresholdInFrames { get; private set; }
		public int UnderrunCount { get; private set; }
		public PlaybackParams PlaybackParams { get; set; } = new PlaybackParams();
		public bool IsPlaying { get { lock (gate) return playing; } }

		/// <summary>Frames played out so far (never more than were written).</summary>
		public int PlaybackHeadPosition
		{
			get
			{
				lock (gate)
				{
					var played = framesPlayedBefore + (playing ? clock.ElapsedTicks * SampleRate / Stopwatch.Frequency : 0);
					if (played > framesWritten) { UnderrunCount += playing && framesWritten > 0 ? 1 : 0; framesPlayedBefore = framesWritten; if (playing) clock.Restart(); played = framesWritten; }
					return (int)played;
				}
			}
		}

		public int SetBufferSizeInFrames(int bufferSizeInFrames)
		{
			if (State != AudioTrackState.Initialized) return -3;
			BufferSizeInFrames = Math.Max(1, Math.Min(bufferSizeInFrames, BufferCapacityInFrames));
			return BufferSizeInFrames;
		}

		/// <summary>
		/// No check is made for values under 1 or for an uninitialized track, where Android throws.
		/// </summary>
		public int SetStartThresholdInFrames(int startThresholdInFrames) { StartThresholdInFrames = Math.Min(startThresholdInFrames, BufferSizeInFrames); return StartThresholdInFrames; }

		/// <summary>Writes what fits in the buffer (blocking mode waits for room); the bytes written, or a negative error.</summary>
		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes, WriteMode writeMode)
		{
			if (released || State != AudioTrackState.Initialized) return -3;
			if (audioData == null || offsetInBytes < 0 || sizeInBytes < 0 || offsetInBytes + sizeInBytes > audioData.Length) return -2;
			var frames = sizeInBytes / bytesPerFrame;
			while (true)
			{
				lock (gate)
				{
					var room = BufferSizeInFrames - (framesWritten - PlaybackHeadPosition);
					if (room >= frames || writeMode == WriteMode.NonBlocking || !playing)
					{
						// Only the frame count is kept; the audio bytes are never read or played.
						var taken = (int)Math.Max(0, Math.Min(room, frames));
						framesWritten += taken;
						return taken * bytesPerFrame;
					}
				}
				Thread.Sleep(2);
			}
		}

		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes) => Write(audioData, offsetInBytes, sizeInBytes, WriteMode.Blocking);

		public void Play() { lock (gate) { if (State != AudioTrackState.Initialized) throw new Java.Lang.IllegalStateException("play() called on uninitialized AudioTrack."); if (!playing) { playing = true; clock.Restart(); } } }
		/// <summary>
		/// There is no initialized check here, where Android's pause throws IllegalStateException
		/// on an uninitialized track.
		/// </summary>
		public void Pause() { lock (gate) { framesPlayedBefore = PlaybackHeadPosition; playing = false; clock.Reset(); } }
		public void Stop() { lock (gate) { if (State != AudioTrackState.Initialized) throw new Java.Lang.IllegalStateException("stop() called on uninitialized AudioTrack."); framesPlayedBefore = PlaybackHeadPosition; playing = false; clock.Reset(); } }
		/// <summary>
		/// Written but unplayed frames are dropped even while playing; Android flushes only a
		/// paused or stopped streaming track.
		/// </summary>
		public void Flush() { lock (gate) framesWritten = framesPlayedBefore; }
		public void Release() { lock (gate) { playing = false; released = true; State = AudioTrackState.Uninitialized; } }

		public class Builder : Java.Lang.Object
		{
			AudioFormat format = new AudioFormat.Builder().Build();
			int bufferSize;
			/// <summary>
			/// Audio attributes are ignored, as are the performance and transfer modes below.
			/// </summary>
			public Builder SetAudioAttributes(AudioAttributes attributes) => this;
			public Builder SetAudioFormat(AudioFormat audioFormat) { format = audioFormat; return this; }
			public Builder SetBufferSizeInBytes(int bufferSizeInBytes) { bufferSize = bufferSizeInBytes; return this; }
			public Builder SetPerformanceMode(AudioTrackPerformanceMode performanceMode) => this;
			public Builder SetTransferMode(AudioTrackMode mode) => this;
			public AudioTrack Build() => new AudioTrack(format.SampleRate, AudioHardware.Channels(format.ChannelMask), format.Encoding, bufferSize > 0 ? bufferSize : AudioHardware.MinBuffer(format.SampleRate, AudioHardware.Channels(format.ChannelMask), format.Encoding));
		}
	}

	/// <summary>A microphone recorder: a blocking read gives silence, paced at the recorder's rate.</summary>
	public class AudioRecord : Java.Lang.Object
	{
		readonly int bytesPerMs;
		readonly Stopwatch clock = new Stopwatch();
		long bytesRead;
		volatile bool recording;

		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			Source = audioSource;
			SampleRate = sampleRateInHz;
			var channels = AudioHardware.Channels(channelConfig);
			bytesPerMs = AudioHardware.BytesPerMs(sampleRateInHz, channels);
			State = AudioHardware.MinBuffer(sampleRateInHz, channels, audioFormat) > 0 && bufferSizeInBytes > 0 ? State.Initialized : State.Uninitialized;
			AudioSessionId = AudioHardware.NewSession();
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => AudioHardware.MinBuffer(sampleRateInHz, AudioHardware.Channels(channelConfig), audioFormat);

		public AudioSource Source { get; }
		public int SampleRate { get; }
		public State State { get; private set; }
		public int AudioSessionId { get; }
		public bool IsRecording => recording;

		public void StartRecording()
		{
			if (State != State.Initialized) throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
			bytesRead = 0;
			clock.Restart();
			recording = true;
		}

		public void Stop() => recording = false;
		public void Release() { recording = false; State = State.Uninitialized; }

		/// <summary>Waits until the requested bytes have been "captured", then fills them with silence; -3 when not recording.</summary>
		public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			if (!recording) return -3;
			var due = (bytesRead + sizeInBytes) / bytesPerMs;
			var wait = due - clock.ElapsedMilliseconds;
			if (wait > 0) Thread.Sleep((int)wait);
			Array.Clear(audioData, offsetInBytes, sizeInBytes);
			bytesRead += sizeInBytes;
			return sizeInBytes;
		}

		public int GetTimestamp(AudioTimestamp outTimestamp, AudioTimebase timebase)
		{
			if (!recording) return -3;
			outTimestamp.FramePosition = bytesRead / 2;
			// The timebase is ignored; NanoTime always comes from Stopwatch rather than the
			// boot-time clock Android uses for Boottime.
			outTimestamp.NanoTime = (long)(Stopwatch.GetTimestamp() * (1_000_000_000.0 / Stopwatch.Frequency));
			return 0;
		}
	}

	/// <summary>Plays DTMF and call-progress tones: the tones started are recorded.</summary>
	public class ToneGenerator : Java.Lang.Object
	{
		public ToneGenerator(Stream streamType, int volume) { StreamType = streamType; Volume = volume; }
		public Stream StreamType { get; }
		public int Volume { get; }
		public Tone? Playing { get; private set; }
		/// <summary>
		/// No sound is made: the tone is only recorded through AndroidHost.Record, and the duration
		/// never ends it.
		/// </summary>
		public bool StartTone(Tone toneType, int durationMs) { Playing = toneType; Android.Host.AndroidHost.Record("tone", toneType + " " + durationMs + "ms"); return true; }
		public bool StartTone(Tone toneType) => StartTone(toneType, -1);
		public void StopTone() => Playing = null;
		public void Release() => Playing = null;
	}

	/// <summary>Plays a sound resource or URI: preparing, starting and stopping are recorded; the sound "ends" at once unless it loops.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		public event EventHandler Prepared;
		public event EventHandler Completion;

		public bool Looping { get; set; }
		public bool IsPlaying { get; private set; }
		public string DataSource { get; private set; }
		public AudioAttributes AudioAttributes { get; private set; }
		bool prepared, released;

		public static MediaPlayer Create(Android.Content.Context context, int resid) => Create(context, resid, null, 0);

		public static MediaPlayer Create(Android.Content.Context context, int resid, AudioAttributes audioAttributes, int audioSessionId)
		{
			var player = new MediaPlayer { DataSource = "res:" + resid, AudioAttributes = audioAttributes };
			player.prepared = true;
			return player;
		}

		public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri) => DataSource = uri?.ToString() ?? throw new ArgumentNullException(nameof(uri));
		public void SetAudioAttributes(AudioAttributes attributes) => AudioAttributes = attributes;

		public void Prepare()
		{
			if (DataSource == null) throw new Java.Lang.IllegalStateException("No data source.");
			prepared = true;
			Prepared?.Invoke(this, EventArgs.Empty);
		}

		public void Start()
		{
			if (!prepared || released) throw new Java.Lang.IllegalStateException("start called in state " + (released ? "released" : "idle"));
			IsPlaying = true;
			Android.Host.AndroidHost.Record("sound", DataSource + (Looping ? " (loop)" : string.Empty));
			// Completion fires within Start, on the caller's thread, where Android raises it later
			// once playback ends.
			if (!Looping) { IsPlaying = false; Completion?.Invoke(this, EventArgs.Empty); }
		}

		/// <summary>
		/// The player stays prepared, so Start works again without Prepare, unlike Android, where a
		/// stopped player must be prepared first.
		/// </summary>
		public void Stop() => IsPlaying = false;
		public void Release() { IsPlaying = false; released = true; }
		protected override void Dispose(bool disposing) { Release(); base.Dispose(disposing); }
	}
}

namespace Android.Media.Audiofx
{
	/// <summary>A platform audio effect on a recorder's session; the stand-in offers each effect and keeps its switch.</summary>
	public abstract class AudioEffect : Java.Lang.Object
	{
		protected AudioEffect(int audioSession) { AudioSession = audioSession; }
		public int AudioSession { get; }
		public bool Enabled { get; private set; }
		public bool HasReleased { get; private set; }
		public int SetEnabled(bool enabled) { if (HasReleased) throw new Java.Lang.IllegalStateException("Effect released."); Enabled = enabled; return 0; }
		public void Release() { Enabled = false; HasReleased = true; }
	}

	public class AcousticEchoCanceler : AudioEffect
	{
		AcousticEchoCanceler(int audioSession) : base(audioSession) { }
		/// <summary>
		/// Always true here; Android reports whether the device offers the effect.
		/// </summary>
		public static bool IsAvailable => true;
		public static AcousticEchoCanceler Create(int audioSession) => new AcousticEchoCanceler(audioSession);
	}

	public class AutomaticGainControl : AudioEffect
	{
		AutomaticGainControl(int audioSession) : base(audioSession) { }
		public static bool IsAvailable => true;
		public static AutomaticGainControl Create(int audioSession) => new AutomaticGainControl(audioSession);
	}

	public class NoiseSuppressor : AudioEffect
	{
		NoiseSuppressor(int audioSession) : base(audioSession) { }
		public static bool IsAvailable => true;
		public static NoiseSuppressor Create(int audioSession) => new NoiseSuppressor(audioSession);
	}
}
