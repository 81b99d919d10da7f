/*
 * Checks incoming audio buffers for sound while ShouldDetectSound is on, and raises SoundDetected
 * for each buffer that holds some.
 */
using System;
using NAudio.Wave;
using SoldeTor.Softphone.Shared.Sound;
using FM.IceLink;

namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// Looks at the buffers a playback sink receives and raises SoundDetected when one holds sound,
    /// while detection is switched on.
    /// </summary>
    public class BufferAnalyzer
    {
        private SoundDetector _detector;
        private AudioConfig _detectorConfig;

        public event EventHandler SoundDetected;

        public bool ShouldDetectSound { get; set; }

        public void Analyze(AudioBuffer buffer)
        {
            var data = buffer?.DataBuffer;
            if (!ShouldDetectSound || data == null || data.Length == 0)
            {
                return;
            }

            var format = buffer.Format;
            // The detector is built on first use and rebuilt whenever the clock rate or channel
            // count changes. For example, 48000 Hz stereo followed by 16000 Hz mono builds a new
            // one. Samples are read as 16-bit.
            if (_detector == null || _detectorConfig.ClockRate != format.ClockRate || _detectorConfig.ChannelCount != format.ChannelCount)
            {
                _detector = new SoundDetector(new WaveFormat(format.ClockRate, 16, format.ChannelCount));
                _detectorConfig = format;
            }

            if (_detector.IsSound(data.Data, data.Index, data.Length))
            {
                SoundDetected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
