/*
 * Builds the Android echo-cancellation processor for 48 kHz stereo audio, seeding it with the
 * summed playback and capture buffer delays, and supplies a plain AudioTrackSink as the output
 * mixer sink.
 */
using FM.IceLink;
using FM.IceLink.Android;
using FM.IceLink.AudioProcessing;

using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core;
using AecContext = CALBEREL.SoldeTor.Softphone2.AecContext;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
	public class AecContextDroid : AecContext
	{
		static AudioConfig config = new AudioConfig( 48000, 2 );

		protected override AecPipe CreateProcessor()
		{
			// The playback delay comes from the tuned-latency sink when the V2 setting is on,
			// otherwise from the stock sink.
			int outputDelay = SoftphoneHelper.Instance.IsAudioSinkV2Enabled
				? AudioTrackSinkWithTunedLatency.getBufferDelay( config )
				: AudioTrackSink.getBufferDelay( config );

			int inputDelay = AudioRecordSource.getBufferDelay( config );

			int combinedDelay = outputDelay + inputDelay;

			return new AecProcessor( config, combinedDelay );
		}

		protected override AudioSink CreateOutputMixerSink( AudioConfig config )
		{
			return new AudioTrackSink( config );
		}
	}
}
