/*
 * Provides audio-only local media for the IceLink Android pipeline: all video, view and recorder
 * factories return null. The audio source is an AudioRecordSource set up from SoftphoneHelper's
 * echo cancellation, gain control and noise suppression settings. PCMA and PCMU use the stock
 * encoders. Opus uses a subclass that turns on forward error correction with a packet-loss setting
 * of 100 after frames start flowing. Initialize runs at the end of the constructor, after the base
 * constructor.
 */
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using FM.IceLink.Android;
using Xamarin.Essentials;
using SoldeTor.Softphone.Core;
using Console = System.Console;

namespace CALBEREL.SoldeTor.Softphone2
{
    public class LocalMedia : RtcLocalMedia<FrameLayout>
    {
        public LocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext) :
            base(disableAudio, disableVideo, aecContext)
        {
            Initialize();
        }

        protected override AudioSink CreateAudioRecorder(AudioFormat inputFormat) =>
            null;

        /// <summary>
        /// Holds the most recently created audio source.
        /// </summary>
        private AudioRecordSource _audioSource;

        protected override AudioSource CreateAudioSource(AudioConfig config)
        {
            var context = Application.Context;
            var deviceInfo = DeviceInfo.Model;
            // A device model that is not already on IceLink's voice-communication blacklist is
            // added to it only while the source is being built.
            var isBlackListed = AudioRecordSource.GetVoiceCommunicationBlackList().Contains(deviceInfo);
            if (!isBlackListed)
                AudioRecordSource.AddDeviceToVoiceCommunicationBlackList(deviceInfo);
            
            _audioSource = new AudioRecordSource(context, config)
            {
                UseAcousticEchoCanceler = SoftphoneHelper.Instance.UseAcousticEchoCanceler,
                UseAutomaticGainControl = SoftphoneHelper.Instance.UseAutomaticGainControl,
                UseNoiseSuppressor = SoftphoneHelper.Instance.UseNoiseSuppressor
            };
            
            // For devices that were not already listed, the source is switched to
            // VoiceCommunication after construction and the blacklist is restored. Devices that
            // were already listed keep whatever source the constructor chose.
            if (!isBlackListed)
            {
                _audioSource.AudioSource = global::Android.Media.AudioSource.VoiceCommunication;
                AudioRecordSource.RemoveDeviceFromVoiceCommunicationBlackList(deviceInfo);
            }

            return _audioSource;
        }

        protected override VideoSource CreateVideoSource() =>
            null;
        
        protected override ViewSink<FrameLayout> CreateViewSink() =>
            null;
        
        protected override AudioEncoder CreatePcmaEncoder(AudioConfig config) => new FM.IceLink.Pcma.Encoder(config);
        protected override AudioEncoder CreatePcmuEncoder(AudioConfig config) => new FM.IceLink.Pcmu.Encoder(config);
        
        /// <summary>
        /// Opus encoder that adjusts its codec config once, after it has encoded its first frame.
        /// </summary>
        private class MyOpusEncoder : FM.IceLink.Opus.Encoder
        {
            private bool _saved;
            private bool _initialized;
            
            public MyOpusEncoder(AudioConfig config) : base(config)
            {
            }
            
            protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer)
            {
                base.DoProcessFrame(frame, inputBuffer);
                _initialized = true;
            }

            protected override void DoProcessControlFrames(MediaControlFrame[] controlFrames)
            {
                base.DoProcessControlFrames(controlFrames);
                // Control frames trigger the adjustment. It only takes effect once a frame has
                // been processed, and it stops after one successful save.
                InitEncoderFEC();
            }
            
            private void InitEncoderFEC()
            {
                // With res at 100, FEC is switched on and PacketLossPercent is raised to 100 if it
                // is lower.
                var res = 100;
                if (res < 0)
                    return;

                if (!_initialized || _saved) return;

                var changed = false;
                var config = CodecConfig;
                if (config.ForwardErrorCorrection != (res > 0))
                {
                    config.ForwardErrorCorrection = res > 0;
                    changed = true;
                }

                if (res > 0 && config.PacketLossPercent < res)
                {
                    config.PacketLossPercent = res;
                    changed = true;
                }

                if (changed)
                {
                    // A return of 0 from SetCodecConfig counts as success. Otherwise _saved stays
                    // false and the next batch of control frames tries again.
                    if (SetCodecConfig(config) == 0)
                    {
                        StaticOutputBitrate = true;
                        DisableFec = true;
                        _saved = true;
                    }
                }
                else
                {
                    // Nothing needed changing, so the config counts as saved and no further
                    // attempts are made.
                    _saved = true;
                }
            }
        }

        protected override AudioEncoder CreateOpusEncoder(AudioConfig config) => new MyOpusEncoder(config);
        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat) => null;
        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat) => null;
        protected override VideoEncoder CreateH264Encoder() => null;
        protected override VideoEncoder CreateVp8Encoder() => null;
        protected override VideoEncoder CreateVp9Encoder() => null;
    }
}
