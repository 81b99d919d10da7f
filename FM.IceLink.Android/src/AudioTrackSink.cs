using Android.Media;
using Android.OS;
using System;

namespace FM.IceLink.Android
{
    /// <summary>
    /// An audio sink that renders audio to the device speaker.
    /// </summary>
    public class AudioTrackSink : AudioSink
    {
        /// <summary>
        /// Read once, in the constructor's Initialize call. Setting it afterwards does not change
        /// the existing track.
        /// </summary>
        private global::Android.Media.Stream audioStreamType;
        /// <summary>
        /// Gets or sets the audio stream type.
        /// </summary>
        /// <value>The audio stream.</value>
        public global::Android.Media.Stream AudioStreamType
        {
            get
            {
                return audioStreamType;
            }
            set
            {
                audioStreamType = value;
            }
        }

        /// <summary>
        /// An optional label used when describing the sink to a user.
        /// </summary>
        public override string Label
        {
            get
            {
                return "Android AudioTrack Sink";
            }
        }

        /// <summary>
        /// Calculate the output buffer delay for the given configuration.
        /// </summary>
        /// <param name="config">Audio configuration.</param>
        /// <returns></returns>
        public static int getBufferDelay(AudioConfig config)
        {
            // Same byte-to-millisecond conversion as AudioRecordSource.getBufferDelay, but using
            // the playback minimum buffer. It does not include the fourfold buffer this sink
            // actually allocates, so the real delay is about four times the returned value.
            int clockRate = config.ClockRate;
            int channelCount = config.ChannelCount;

            ChannelOut channelConfig = (channelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;
            int minBufferSize = AudioTrack.GetMinBufferSize(clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit);

            int bytesPerMs = clockRate * channelCount * 2 / 1000;
            return minBufferSize / bytesPerMs;
        }

        private AudioTrack audioTrack;

        #region LIFECYCLE

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioTrackSink" /> class.
        /// </summary>
        /// <param name="config">The config.</param>
        public AudioTrackSink(AudioConfig config) : base(new Pcm.Format(config))
        {
            Initialize();
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="AudioTrackSink" /> class.
        /// </summary>
        /// <param name="input">The input.</param>
        public AudioTrackSink(IAudioOutput input) : this(input.Config)
        {
            AddInput(input);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioTrackSink" /> class.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        public AudioTrackSink(IAudioOutput[] inputs) : this(inputs[0].Config)
        {
            AddInputs(inputs);
        }

        private void Initialize()
        {
            int clockRate = InputFormat.ClockRate;

            ChannelOut channelConfig = (InputFormat.ChannelCount == 1) ? ChannelOut.Mono : ChannelOut.Stereo;
            int minBufferSize = AudioTrack.GetMinBufferSize(clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit);

            // For example, a 3840-byte minimum becomes 15360 bytes. This adds about four times the
            // minimum buffer latency to playback.
            minBufferSize *= 4; //Larger buffer to ensure smooth playback in poor conditions. Also when device is under load AudioTrack sometimes fails to play properly.

            // Playback starts right away in streaming mode, so frames can be written as soon as
            // the sink exists.
            audioTrack = new AudioTrack(AudioStreamType, clockRate, channelConfig, global::Android.Media.Encoding.Pcm16bit, minBufferSize, AudioTrackMode.Stream);
            if (audioTrack.State != AudioTrackState.Initialized)
            {
                throw new Exception("Device does not support requested audio format.");
            }
            audioTrack.Play();
        }

        /// <summary>
        /// Occurs when a frame is rendered.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="inputBuffer">The input buffer.</param>
        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer)
        {
            if (audioTrack == null)
            {
                throw new Exception("AudioTrackSink must be opened before a frame can be processed!");
            }

            // Raises whichever thread delivers frames to urgent-audio priority the first time it
            // renders.
            if (Process.GetThreadPriority(Process.MyTid()) != (int)ThreadPriority.UrgentAudio)
            {
                Process.SetThreadPriority(ThreadPriority.UrgentAudio);
            }

            DataBuffer dataBuffer = inputBuffer.DataBuffer;

            // A non-blocking write never stalls the frame thread. When the track buffer is full,
            // the part that does not fit is dropped and the return value is ignored.
            audioTrack.Write(dataBuffer.Data, dataBuffer.Index, dataBuffer.Length, WriteMode.NonBlocking);
        }

        /// <summary>
        /// Occurs when disposed.
        /// </summary>
        protected override void DoDestroy()
        {
            // Stop is called before Release. audioTrack is not nulled afterwards, so a frame
            // arriving after destroy passes the null check.
            if (audioTrack != null)
            {
                audioTrack.Stop();
                audioTrack.Release();
            }
        }

        #endregion
    }
}
