/*
 * Builds the receive-side audio pipeline for a call on top of the IceLink remote media base. The
 * constructor stores the call accessor and early-media flag, then runs Initialize. The base then
 * obtains decoders and sinks from the factory overrides here: PCMA, PCMU and Opus decoders, and
 * null for every video part. Subclasses must supply the audio sink and the sound-detection switch,
 * and raise SoundDetected through InvokeSoundDetected. SpeakerStats is an immutable set of
 * playback buffer counters that subclasses may return from GetStats.
 */
using System;
using Android.Widget;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using SoldeTor.Softphone.Core;
using Console = System.Console;

namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// Receive-side audio pipeline. Subclasses supply the sink and sound detection; video parts are
    /// all left null.
    /// </summary>
    public abstract class RemoteMedia : RtcRemoteMedia<FrameLayout>
    {
        /// <summary>
        /// May be null when no call accessor is passed in.
        /// </summary>
        protected readonly Func<Connection> getCall;
        protected readonly bool earlyMediaEnabled;

        public event EventHandler SoundDetected;
        
        public RemoteMedia(
            bool disableAudio,
            bool disableVideo,
            bool earlyMediaEnabled,
            AecContext aecContext,
            Func<Connection> getCall = null
            ) : base(disableAudio, disableVideo, aecContext)
        {
            this.getCall = getCall;
            this.earlyMediaEnabled = earlyMediaEnabled;

            // Initialize runs only after both fields are assigned, so any subclass override it
            // reaches can already read them.
            Initialize();
        }

        /// <summary>
        /// Subclasses without playback counters report all -1 values.
        /// </summary>
        public virtual SpeakerStats GetStats() => SpeakerStats.Empty;

        protected override AudioSink CreateAudioRecorder(AudioFormat inputFormat) => null;

        /// <summary>
        /// Redeclared abstract so each subclass must provide its own playback sink; this class has
        /// no default.
        /// </summary>
        protected abstract override AudioSink CreateAudioSink(AudioConfig config);
        
        protected override AudioDecoder CreatePcmaDecoder(AudioConfig config) => new FM.IceLink.Pcma.Decoder(config);
        protected override AudioDecoder CreatePcmuDecoder(AudioConfig config) => new FM.IceLink.Pcmu.Decoder(config);
        /// <summary>
        /// The stock Opus decoder is used here, unlike the custom Opus encoder on the send side in
        /// LocalMedia.
        /// </summary>
        protected override AudioDecoder CreateOpusDecoder(AudioConfig config) => new FM.IceLink.Opus.Decoder(config);

        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat) => null;
        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat) => null;
        protected override ViewSink<FrameLayout> CreateViewSink() => null;

        protected override VideoDecoder CreateH264Decoder() => null;
        protected override VideoDecoder CreateVp8Decoder() => null;
        protected override VideoDecoder CreateVp9Decoder() => null;

        /// <summary>
        /// The sender argument is ignored; listeners always receive this instance.
        /// </summary>
        protected void InvokeSoundDetected(object sender, EventArgs args)
        {            
            // The incoming args are dropped as well; listeners always get EventArgs.Empty.
            SoundDetected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Start and Stop only forward true or false here, so each subclass decides what detection
        /// does and when it calls InvokeSoundDetected.
        /// </summary>
        protected abstract void SetDetectingSound(bool shouldDetectSound);
        public void StopDetectingSound() => SetDetectingSound(false);
        public void StartDetectingSound() => SetDetectingSound(true);
        
        public override void Destroy()
        {
            base.Destroy();
        }
    }

    /// <summary>
    /// Playback buffer counters. A value of -1 means not reported, as in Empty.
    /// </summary>
    public class SpeakerStats
    {
        /// <summary>
        /// Every counter defaults to -1, so a subclass can report only some of them. For example,
        /// new SpeakerStats(960, 480) leaves UnderrunCount and OverrunCount at -1.
        /// </summary>
        public SpeakerStats(int bufferSize = -1, int bufferedSize = -1, int underrunCount = -1, int overrunCount = -1)
        {
            this.BufferSize = bufferSize;
            this.BufferedSize = bufferedSize;
            this.UnderrunCount = underrunCount;
            this.OverrunCount = overrunCount;
        }
        public int BufferSize { get; }
        public int BufferedSize { get; }


        public int UnderrunCount { get; }
        public int OverrunCount { get; }

        /// <summary>
        /// One shared instance, which cannot be altered because every property is get-only.
        /// </summary>
        public static readonly SpeakerStats Empty = new SpeakerStats();
    }
}
