/*
 * Plays PCM through an Android AudioTrack in low-latency stream mode. Track capacity is sized for
 * 1200 ms and the active buffer for about 150 ms, both rounded up to multiples of the platform
 * minimum buffer. The constructor builds and starts the track. DoProcessFrame discards frames
 * until the call connection reports Connected, then writes each buffer, counts the frames written
 * and, when a latency tuner exists, passes it the number of unqueued blocks. The properties and
 * GetStats report sizes in milliseconds, and DoDestroy stops and releases the track.
 */
using System;

using Android.App;
using Android.Media;
using Android.OS;

using FM.IceLink;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core;
using SoldeTor.Softphone.Core.Logging;
using AudioFormat = FM.IceLink.AudioFormat;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
	public class AudioTrackSinkWithTunedLatency : AudioSink
	{
		/// <summary>
		/// Millisecond targets for capacity and starting buffer; the size helpers convert them to
		/// bytes for 16-bit samples.
		/// </summary>
		private static readonly int _audioBufferMaxSize = 1200;
		private static readonly int _audioBufferDefaultSize = 150;

		private AudioTrack _audioTrack;
		/// <summary>
		/// Makes the Description log happen on the first processed frame only.
		/// </summary>
		private bool _start = true;
		private Func<Connection> _getCall;

		private WriteMode _writeMode = WriteMode.NonBlocking;
		private AudioLatencyTuner _latencyTuner;

		/// <summary>
		/// Latched true the first time the connection is seen Connected and never cleared. With no
		/// getCall, Call stays null and nothing is ever written.
		/// </summary>
		private bool _firstConnect;

		private int _framesPerMs;
		private int _bytePerFrame;
		/// <summary>
		/// Bytes per platform burst, used to turn unwritten bytes into overrun blocks; stays 0 when
		/// no tuner is created.
		/// </summary>
		private int _bytePerBlock;
		/// <summary>
		/// Running count compared with PlaybackHeadPosition to estimate queued audio.
		/// </summary>
		private uint _framesWritten;

		public AudioTrackSinkWithTunedLatency( AudioConfig config, Func<Connection> getCall = null )
			: base( new FM.IceLink.Pcm.Format( config ) )
		{
			_getCall = getCall;

			// Blocking writes wait for space, so fewer partial writes and overrun blocks are
			// reported to the tuner.
			if( SoftphoneHelper.Instance.IsBlockingWriteEnabled )
				_writeMode = WriteMode.Blocking;

			Initialize();
		}

		public AudioTrackSinkWithTunedLatency( IAudioOutput input, Func<Connection> getCall = null )
			: this( input.Config, getCall )
		{
			AddInput( input );
		}

		/// <summary>
		/// Takes the format from the first input, so an empty array throws.
		/// </summary>
		public AudioTrackSinkWithTunedLatency( IAudioOutput[] inputs, Func<Connection> getCall = null )
			: this( inputs[ 0 ].Config, getCall )
		{
			AddInputs( inputs );
		}

		public Connection Call => _getCall?.Invoke();

		public override string Label => "CALBEREL Android AudioTrack Sink";

		public string Description { get; private set; }

		public int AudioBufferMaxSize { get; private set; }

		public int AudioBufferMinSize { get; private set; }

		/// <summary>
		/// Active buffer length in ms. It is -1 when _framesPerMs is 0, or when the track access
		/// throws, as it does after DoDestroy clears the track.
		/// </summary>
		public int AudioBufferSize
		{
			get
			{
				try
				{
					if (_framesPerMs > 0)
						return _audioTrack.BufferSizeInFrames / _framesPerMs;
				}
				catch { }

				return -1;
			}
		}

		public int AudioBufferBufferedSize
		{
			get
			{
				try
				{
					if( _framesPerMs > 0 )
					{
						// A uint minus an int is computed as long, so a head past the count gives
						// a negative value and yields 0 rather than wrapping.
						var bufferedframes = _framesWritten - _audioTrack.PlaybackHeadPosition;
						if( bufferedframes > 0 )
							return (int)bufferedframes / _framesPerMs;
						else
							return 0;
					}
				}
				catch { }

				return -1;
			}
		}

		public long LastUsedSystemTimestamp { get; private set; }

		#region API-LATENCYTUNER

		/// <summary>
		/// Without a tuner the counters fall back to SpeakerStats.Empty.
		/// </summary>
		public SpeakerStats GetStats()
		{
			return new SpeakerStats
			(
				AudioBufferSize,
				AudioBufferBufferedSize,
				_latencyTuner?.UnderrunCount ?? SpeakerStats.Empty.UnderrunCount,
				_latencyTuner?.OverrunCount ?? SpeakerStats.Empty.OverrunCount
			);
		}

		#endregion

		#region Sink helper

		/// <summary>
		/// Returns the default buffer size in milliseconds from the format, used by AecContextDroid
		/// as the playback delay.
		/// </summary>
		public static int getBufferDelay(AudioConfig config)
		{
			// Converts the default byte size to ms. Example at 48 kHz stereo with a 3840-byte
			// minimum: 150 ms is 28800 bytes, 28800 / 3840 = 7, plus 1 gives 8 * 3840 = 30720
			// bytes, which is 160 ms.
			return GetAudioBufferDefaultSize( new FM.IceLink.Pcm.Format( config ), 0) * 1000 / (config.ClockRate * config.ChannelCount * 2);
		}

		private static int GetAudioBufferMinSize(AudioFormat format)
		{
			var sampleRate = format.ClockRate;
			var channelCount = format.ChannelCount;
			var channelMask = (channelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;
			var minBufferSize = AudioTrack.GetMinBufferSize( sampleRate, channelMask, Encoding.Pcm16bit );

			return minBufferSize;
		}

		/// <summary>
		/// A minBufferSize of 0 makes it query the platform. If that also yields 0, the size is
		/// returned unrounded. Otherwise an extra minimum buffer is added even when the target
		/// divides exactly.
		/// </summary>
		private static int GetAudioBufferDefaultSize(AudioFormat format, int minBufferSize = 0)
		{
			var sampleRate = format.ClockRate;
			var channelCount = format.ChannelCount;

			if( minBufferSize == 0 )
			{
				var channelMask = (channelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;
				minBufferSize = AudioTrack.GetMinBufferSize( sampleRate, channelMask, Encoding.Pcm16bit ); ;
			}

			if( minBufferSize == 0 )
				return _audioBufferDefaultSize * sampleRate * channelCount * 2 / 1000;
			else
				return (_audioBufferDefaultSize * sampleRate * channelCount * 2 / 1000 / minBufferSize + 1) * minBufferSize;
		}

		/// <summary>
		/// Same rounding as the default size, for the 1200 ms capacity. Example with a 3840-byte
		/// minimum: 61 * 3840 = 234240 bytes.
		/// </summary>
		private static int GetAudioBufferMaxSize(AudioFormat format, int minBufferSize = 0)
		{
			var sampleRate = format.ClockRate;
			var channelCount = format.ChannelCount;

			if( minBufferSize == 0 )
			{
				var channelMask = (channelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;
				minBufferSize = AudioTrack.GetMinBufferSize( sampleRate, channelMask, Encoding.Pcm16bit ); ;
			}

			if( minBufferSize == 0)
				return _audioBufferMaxSize * sampleRate * channelCount * 2 / 1000;
			else
				return (_audioBufferMaxSize * sampleRate * channelCount * 2 / 1000 / minBufferSize + 1) * minBufferSize;
		}

		private void Initialize()
		{
			var sampleRate = base.InputFormat.ClockRate;
			var channelCount = base.InputFormat.ChannelCount;
			var channelMask = (channelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;

			var minBufferSize       = GetAudioBufferMinSize( base.InputFormat );
			var defaultBufferSize   = GetAudioBufferDefaultSize( base.InputFormat, minBufferSize );
			var maxBufferSize       = GetAudioBufferMaxSize( base.InputFormat, minBufferSize );

			// Byte sizes converted to milliseconds for 16-bit samples: bytes * 1000 / (rate *
			// channels * 2).
			AudioBufferMinSize = minBufferSize * 1000 / (sampleRate * channelCount * 2);
			AudioBufferMaxSize = maxBufferSize * 1000 / (sampleRate * channelCount * 2);

			var track_format = new global::Android.Media.AudioFormat.Builder()
				.SetEncoding( Encoding.Pcm16bit )
				.SetSampleRate( sampleRate )
				.SetChannelMask( channelMask )
				.Build();

			var track_attributes = new AudioAttributes.Builder()
				.SetUsage( AudioUsageKind.VoiceCommunication )
				.SetContentType( AudioContentType.Speech )
				.Build();

			// Capacity is requested as the rounded maximum size; the active size is reduced below
			// it afterwards.
			_audioTrack = new AudioTrack.Builder()
				.SetAudioAttributes(track_attributes)
				.SetAudioFormat(track_format)
				.SetBufferSizeInBytes(maxBufferSize)
				.SetPerformanceMode(AudioTrackPerformanceMode.LowLatency)
				.SetTransferMode(AudioTrackMode.Stream)
				.Build();

			if( _audioTrack.State != AudioTrackState.Initialized )
				throw new Exception( "Device does not support requested audio format." );

			var capacityInFrames = _audioTrack.BufferCapacityInFrames;
			// Example: 234240 bytes gives 58560 frames over 1220 ms, so 48 frames per ms and 4
			// bytes per frame.
			_framesPerMs = capacityInFrames / AudioBufferMaxSize;
			_bytePerFrame = maxBufferSize / capacityInFrames;

			try
			{
				// Scales the default bytes to frames: 30720 * 58560 / 234240 = 7680 frames, or 160
				// ms.
				int desiredSize = defaultBufferSize * capacityInFrames / maxBufferSize;
				_audioTrack.SetBufferSizeInFrames( desiredSize );

				if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
				{
					// On Android 12 and later, playback starts once half the active buffer is
					// queued. Failures here are only logged, so the track keeps its size and still
					// plays.
					_audioTrack.SetStartThresholdInFrames(desiredSize / 2);
				}
			}
			catch( Exception ex )
			{
				LogSoftphone.Instance.Error( ex );
			}

			if (SoftphoneHelper.Instance.IsLatencyTunerEnabled)
			{
				var audioManager = AudioManager.FromContext(Application.Context);
				if (audioManager != null)
				{
					// The device's output burst size becomes the tuner's block. When it is missing
					// or not positive, no tuner is created and _bytePerBlock stays 0.
					string sFramesPerBuffer = audioManager.GetProperty(AudioManager.PropertyOutputFramesPerBuffer);
					if (int.TryParse(sFramesPerBuffer, out int nFramesPerBuffer) && nFramesPerBuffer > 0)
					{
						// Example: 192 frames * 4 bytes = 768 bytes per block.
						_bytePerBlock = maxBufferSize * nFramesPerBuffer / capacityInFrames;
						_latencyTuner = new AudioLatencyTuner(_audioTrack, nFramesPerBuffer, _framesPerMs, 8);
					}
				}
			}

			Description = $"ClockRate={sampleRate}, ChannelCount={channelCount}, AudioBufferMinSize={minBufferSize}/{AudioBufferMinSize}ms, AudioBufferMaxSize={maxBufferSize}/{AudioBufferMaxSize}ms/{_audioTrack.BufferCapacityInFrames}f, AudioBufferSize={AudioBufferSize}ms/{_audioTrack.BufferSizeInFrames}f, writeMode={_writeMode}";

			_audioTrack.Play();
		}

		protected override void DoProcessFrame( AudioFrame frame, AudioBuffer inputBuffer )
		{
			var track = _audioTrack;
			// The field is null after DoDestroy.
			if( track == null )
				throw new Exception( "AudioTrackSink must be opened before a frame can be processed!" );

			if( _start )
			{
				_start = false;
				LogSoftphone.Instance.Info( Description );
			}

			if( !_firstConnect )
			{
				var conn = Call;
				if( conn != null)
					_firstConnect = conn.State == ConnectionState.Connected;
			}

			if( !_firstConnect )
				return;

			LastUsedSystemTimestamp = frame.SystemTimestamp;

			var buffer = inputBuffer.DataBuffer;
			// A non-blocking write can queue fewer bytes than offered; a result of 0 or below
			// skips the counting and the tuner.
			var bytesWritten = track.Write( buffer.Data, 0, buffer.Length, _writeMode );
			if (bytesWritten > 0)
			{
				var frameCount = (uint)(bytesWritten / _bytePerFrame);

				_framesWritten += frameCount;

				if (_latencyTuner != null)
				{
					int overrunBlocks = 0;
					// Whole blocks left unwritten. Example: 3840 offered, 2304 written, 768 per
					// block gives 2 overrun blocks; a leftover under one block counts as 0.
					if (bytesWritten < buffer.Length && _bytePerBlock > 0)
						overrunBlocks = (buffer.Length - bytesWritten) / _bytePerBlock;

					_latencyTuner.Update(overrunBlocks, out int underrunChange);
				}
			}
		}

		protected override void DoDestroy()
		{
            var track = _audioTrack;
			// With the field cleared first, later DoProcessFrame calls throw and the size
			// properties return -1 instead of touching the released track.
			_audioTrack = null;

			// https://developer.android.com/reference/android/media/AudioTrack#stop()

			if( track != null )
            {
				track.Stop();
				track.Release();
			}
		}

		#endregion
	}
}
