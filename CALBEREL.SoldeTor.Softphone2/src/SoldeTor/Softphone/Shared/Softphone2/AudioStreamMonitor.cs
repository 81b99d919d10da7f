/*
 * Watches one IceLink audio stream and raises two events: FirstFrameReceived on the first received
 * audio frame, and DelayedReportBlocks when incoming RTCP report blocks stop advancing. The
 * constructor subscribes to the stream's frame and control-frame events. Each control-frame batch
 * is first logged in detail. Then the extended highest sequence number of a lone report block is
 * compared with the last one seen. Its arrival time is kept only when that sequence moves.
 */
using System;
using FM.IceLink;
using System.Runtime.CompilerServices;
using System.Linq;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Softphone2;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    public class AudioStreamMonitor : IAudioStreamMonitor
    {
        public event EventHandler FirstFrameReceived;
        public event EventHandler DelayedReportBlocks;

        /// <summary>
        /// Set on the first frame so the event fires once; nothing resets it, so a monitor reports
        /// only one first frame.
        /// </summary>
        bool _firstAudioFrameReceived;

        readonly ILogWithLevel _logger;
        readonly AudioStream _audioStream;
        /// <summary>
        /// Four seconds without sequence progress, measured between block arrivals, is the
        /// threshold for raising DelayedReportBlocks.
        /// </summary>
        readonly TimeSpan TimeSpanToGoToControlFrameDelayState = TimeSpan.FromSeconds(4);
        readonly Func<bool> _shouldFireControlBlockDelayFunc;

        /// <summary>
        /// MaxValue until a block with a new sequence arrives; an arrival time minus MaxValue is
        /// negative, so no delay can be reported before a baseline exists.
        /// </summary>
        DateTime _lastReportBlockTime = DateTime.MaxValue;

        /// <summary>
        /// Sequence of the last block that advanced; MinValue marks that there is no baseline, and
        /// it is set again after a delay is reported.
        /// </summary>
        long _highestReportBlockSequence = Int64.MinValue;

        public AudioStreamMonitor(AudioStream stream, ILogWithLevel logger, Func<bool> shouldFireControlBlockDelayFunc)
        {
            _audioStream = stream;
            _logger = logger;
            _shouldFireControlBlockDelayFunc = shouldFireControlBlockDelayFunc;
            _audioStream.OnReceiveFrame += AudioStream_OnReceiveFrame;
            _audioStream.OnRaiseControlFrames += AudioStreamOnOnRaiseControlFrames;
        }

        private void AudioStream_OnReceiveFrame(AudioFrame frame)
        {
            if (!_firstAudioFrameReceived)
            {
                _firstAudioFrameReceived = true;
                FirstFrameReceived?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Logging only: lists the control frame types, then each report block's loss, source,
        /// timing and sequence values. Exceptions are logged and swallowed so they cannot stop the
        /// delay check that follows.
        /// </summary>
        private void ReportControlFrames(MediaControlFrame[] controlFrames)
        {
            try
            {
                _logger.Info2($"------- MediaControlFrames are of type " + string.Join(';', controlFrames.Select(x => x.GetType())));

                var reportFrames = controlFrames.OfType<ReportControlFrame>().ToList();

                if (!reportFrames.Any())
                {
                    return;
                }

                var reportBlockTypes = string.Join(';', reportFrames.SelectMany(x => x.ReportBlocks).Select(x => x.GetType()));

                _logger.Info2($"------- types of reportblocks: " + reportBlockTypes);

                foreach (var block in reportFrames.SelectMany(x => x.ReportBlocks))
                    _logger.Info2($"------- lost:{block.PercentLost}; ssrc:{block.SynchronizationSource}; delay since last:{block.DelaySinceLastSenderReport}; last sender report timestamp:{block.LastSenderReportTimestamp}; highes sequence:{block.ExtendedHighestSequenceNumberReceived}");
            }
            catch (Exception e)
            {
                _logger.Error2(e);
            }
        }

        /// <summary>
        /// When the callback is null or returns false, the delay event is suppressed but sequence
        /// tracking goes on.
        /// </summary>
        bool ShouldReactToReportBlockDelays() =>
        _shouldFireControlBlockDelayFunc != null && _shouldFireControlBlockDelayFunc.Invoke();

        /// <summary>
        /// Usually by remote party periodically.
        /// We use this to see if there is any delay in the communication.
        /// </summary>
        void AudioStreamOnOnRaiseControlFrames(MediaControlFrame[] controlFrames)
        {
            try
            {
                _logger.Info2(string.Empty);

                ReportControlFrames(controlFrames);

                var reportBlocks = controlFrames.OfType<ReportControlFrame>()?.SelectMany(x => x.ReportBlocks)?.ToList();

                // Only the single-block case is judged; batches with several blocks or none return
                // early and leave the stored state unchanged.
                if (reportBlocks.Count > 1)
                {
                    _logger.Info2($"More than one RTCP report block found");
                    return;
                }

                if (!reportBlocks.Any())
                {
                    _logger.Info2($"No RTCP report blocks found");
                    return;
                }

                var reportBlock = reportBlocks.Single();

                var reportBlockArrivalTime = DateTime.UtcNow;

                var reportBlockHighestSequence = reportBlock.ExtendedHighestSequenceNumberReceived;

                _logger.Info2($"Checking RTCP, last arrival:{_lastReportBlockTime:T};this arrival:{reportBlockArrivalTime} - last seq:{_highestReportBlockSequence}; this seq:{reportBlockHighestSequence}");

                // An unchanged sequence means no newer packets were acknowledged. Example:
                // progress last seen at t=0s with sequence 500; a block with 500 at t=3s does
                // nothing, and one at t=5s exceeds four seconds and fires the event.
                if (_highestReportBlockSequence == reportBlockHighestSequence)
                {
                    if (ShouldReactToReportBlockDelays() && reportBlockArrivalTime - _lastReportBlockTime > TimeSpanToGoToControlFrameDelayState)
                    {
                        DelayedReportBlocks?.Invoke(this, new EventArgs());
                        // Resetting to MinValue makes the next block count as progress and store a
                        // fresh arrival time, so another event needs a new four-second stall
                        // measured from that block.
                        _highestReportBlockSequence = Int64.MinValue;
                    }
                    return;
                }

                // Only progress moves the baseline time, so the span checked above measures how
                // long the sequence has stood still.
                _lastReportBlockTime = reportBlockArrivalTime;
                _highestReportBlockSequence = reportBlockHighestSequence;
            }
            catch (Exception e)
            {
                _logger.Error2(e);
            }
        }
    }
}
