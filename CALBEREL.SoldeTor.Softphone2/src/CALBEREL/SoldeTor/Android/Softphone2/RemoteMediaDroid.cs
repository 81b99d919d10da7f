/*
 * Android remote media that builds sound-detecting audio sinks and keeps every sink it creates in
 * a locked list. It uses that list to report speaker statistics, to switch sound detection on or
 * off, and to unhook event handlers on Destroy. SoftphoneHelper.Instance.IsAudioSinkV2Enabled
 * decides at creation time which sink type is built, and each sink's BufferAnalyzer raises
 * SoundDetected into InvokeSoundDetected.
 */
using System;
using System.Collections.Generic;
using CALBEREL.SoldeTor.Softphone2;
using FM.IceLink;
using SoldeTor.Softphone.Core;
using AecContext = CALBEREL.SoldeTor.Softphone2.AecContext;
using RemoteMedia = CALBEREL.SoldeTor.Softphone2.RemoteMedia;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class RemoteMediaDroid : RemoteMedia
    {
        public RemoteMediaDroid(
            bool disableAudio,
            bool disableVideo,
            bool earlyMediaEnabled,
            AecContext aecContext,
            Func<Connection?>? getCall = null)
            : base(disableAudio, disableVideo, earlyMediaEnabled, aecContext, getCall)
        {
        }

        /// <summary>
        /// Every read and change of this list happens inside a lock on the list itself; only
        /// Destroy empties it.
        /// </summary>
        private readonly List<AudioSink> _audioSinks = new List<AudioSink>();

        public override SpeakerStats GetStats()
        {
            lock (this._audioSinks)
            {
                AudioTrackSinkWithTunedLatency? audioSink = null;
                // Only sinks of type AudioTrackSinkWithTunedLatency are considered, and the one
                // with the latest LastUsedSystemTimestamp wins; with timestamps 100 and 250, the
                // second sink's stats are returned. With no such sink, SpeakerStats.Empty is
                // returned.
                foreach (AudioSink sink in this._audioSinks)
                {
                    if (!(sink is AudioTrackSinkWithTunedLatency trackSink))
                    {
                        continue;
                    }
                    if (audioSink == null || audioSink.LastUsedSystemTimestamp < trackSink.LastUsedSystemTimestamp)
                    {
                        audioSink = trackSink;
                    }
                }

                return audioSink?.GetStats() ?? SpeakerStats.Empty;
            }
        }

        protected override AudioSink CreateAudioSink(AudioConfig config)
        {
            var instance = SoftphoneHelper.Instance;
            AudioSink audioSink;

            // Each sink gets its own BufferAnalyzer; only the V2 sink receives getCall.
            if (instance.IsAudioSinkV2Enabled)
            {
                var audioSink2 =
                    new AudioTrackSinkWithTunedLatencyAndDetectingSound(config, new BufferAnalyzer(), this.getCall);
                audioSink2.BufferAnalyzer.SoundDetected += this.InvokeSoundDetected;
                audioSink = audioSink2;
            }
            else
            {
                var audioSink2 = new AudioTrackSinkDetectingSound(config, new BufferAnalyzer());
                audioSink2.BufferAnalyzer.SoundDetected += this.InvokeSoundDetected;

                audioSink = audioSink2;
            }

            // The sink is recorded so that GetStats, SetDetectingSound and Destroy can reach it
            // later.
            lock (this._audioSinks)
            {
                this._audioSinks.Add(audioSink);
            }

            return audioSink;
        }

        protected override void SetDetectingSound(bool shouldDetectSound)
        {
            lock (this._audioSinks)
            {
                // The flag is applied to sinks that already exist; sinks created after this call
                // are not affected by it.
                foreach (AudioSink sink in this._audioSinks)
                {
                    if (sink is AudioTrackSinkWithTunedLatencyAndDetectingSound sinkV2)
                    {
                        sinkV2.BufferAnalyzer.ShouldDetectSound = shouldDetectSound;
                    }

                    if (sink is AudioTrackSinkDetectingSound sinkV1)
                    {
                        sinkV1.BufferAnalyzer.ShouldDetectSound = shouldDetectSound;
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override void Destroy()
        {
            // Unsubscribing keeps the analyzers from calling into this instance after it is
            // destroyed; the base class destroys the sinks.
            lock (this._audioSinks)
            {
                foreach (AudioSink audioSink in this._audioSinks)
                {
                    switch (audioSink)
                    {
                        case AudioTrackSinkWithTunedLatencyAndDetectingSound syncAudioTrackSink:
                            syncAudioTrackSink.BufferAnalyzer.SoundDetected -= this.InvokeSoundDetected;
                            break;
                        case AudioTrackSinkDetectingSound audioTrackSink:
                            audioTrackSink.BufferAnalyzer.SoundDetected -= this.InvokeSoundDetected;
                            break;
                    }
                }

                // After clearing, GetStats returns SpeakerStats.Empty and SetDetectingSound has no
                // sinks to change.
                this._audioSinks.Clear();
            }

            // base.Destroy runs after the lock has been released.
            base.Destroy();
        }
    }
}
