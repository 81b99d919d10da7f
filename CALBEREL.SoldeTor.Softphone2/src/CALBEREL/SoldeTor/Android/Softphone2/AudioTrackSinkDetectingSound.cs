/*
 * Extends the stock AudioTrack sink so each incoming buffer is first given to an optional
 * BufferAnalyzer and then played as usual.
 */
using FM.IceLink;
using FM.IceLink.Android;

using CALBEREL.SoldeTor.Softphone2;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
	public class AudioTrackSinkDetectingSound : AudioTrackSink
	{
		private readonly BufferAnalyzer _bufferAnalyzer;

		public BufferAnalyzer BufferAnalyzer => _bufferAnalyzer;

		public AudioTrackSinkDetectingSound( AudioConfig config, BufferAnalyzer bufferAnalyzer )
			: base(config)
		{
			_bufferAnalyzer = bufferAnalyzer;
		}

		protected override void DoProcessFrame( AudioFrame frame, AudioBuffer inputBuffer )
		{
			// Analysis runs before playback; a null analyzer is skipped.
			_bufferAnalyzer?.Analyze(inputBuffer);
			base.DoProcessFrame( frame, inputBuffer );
		}
	}
}
