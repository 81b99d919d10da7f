/*
 * Adds buffer analysis to the tuned-latency sink: each incoming buffer goes to an optional
 * BufferAnalyzer before the base class applies its connection gate and writes it.
 */
using System;
using FM.IceLink;
using CALBEREL.SoldeTor.Softphone2;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class AudioTrackSinkWithTunedLatencyAndDetectingSound : AudioTrackSinkWithTunedLatency
	{
		private readonly BufferAnalyzer _bufferAnalyzer;

		public BufferAnalyzer BufferAnalyzer => _bufferAnalyzer;

		public AudioTrackSinkWithTunedLatencyAndDetectingSound( AudioConfig config, BufferAnalyzer bufferAnalyzer, Func<Connection> getCall = null )
			: base( config, getCall )
		{
			_bufferAnalyzer = bufferAnalyzer;
		}

		protected override void DoProcessFrame( AudioFrame frame, AudioBuffer inputBuffer )
		{
			// Analysis runs even while the base class is still discarding frames before the call
			// connects.
			_bufferAnalyzer?.Analyze(inputBuffer);
			base.DoProcessFrame( frame, inputBuffer );
		}
	}
}
