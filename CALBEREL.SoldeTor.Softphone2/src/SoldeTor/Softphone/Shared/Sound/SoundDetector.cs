/*
 * Decides whether a chunk of audio bytes rises above a silence threshold. Each call appends the
 * bytes to a buffered provider and drains it one float sample at a time. It then compares the
 * root-mean-square level, in decibels, with -40 dB.
 */
using System;
using NAudio.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SoldeTor.Softphone.Shared.Sound
{
    /// <summary>
    /// Class checks if current audio has sound
    /// </summary>
    public class SoundDetector
    {
        private readonly BufferedWaveProvider _wave;
        private readonly ISampleProvider _sample;
        private readonly float[] _buf = new float[1];

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="waveFormat"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SoundDetector(WaveFormat waveFormat)
        {
            if (waveFormat == null)
            {
                throw new ArgumentNullException();
            }

            // The buffer holds five seconds of audio; with overflow discarding off, adding more
            // than fits throws instead of dropping data. ReadFully false makes Read return 0 once
            // the buffer is empty, which ends the loop in IsSound.
            _wave = new BufferedWaveProvider(waveFormat)
            {
                ReadFully = false,
                DiscardOnBufferOverflow = false,
                BufferLength = waveFormat.AverageBytesPerSecond * 5
            };

            _sample = _wave.ToSampleProvider();
        }

        /// <summary>
        /// return true if the sample has audio
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool IsSound(byte[] buffer, int offset, int count)
        {
            _wave.AddSamples(buffer, offset, count);

            double power = 0;
            int sampleCount = 0;

            while (_sample.Read(_buf, 0, 1) == 1)
            {
                power += _buf[0] * _buf[0];
                sampleCount++;
            }

            // No samples yields false. Example: RMS 0.01 gives 20·log10(0.01) = -40 dB, which
            // counts as sound; RMS 0.005 is about -46 dB, which is silence.
            return sampleCount > 0 && IsSound(Math.Sqrt(power / sampleCount));
        }

        private static bool IsSound(double amplitude, sbyte threshold = -40)
        {
            return Decibels.LinearToDecibels(amplitude) >= threshold;
        }
    }
}
