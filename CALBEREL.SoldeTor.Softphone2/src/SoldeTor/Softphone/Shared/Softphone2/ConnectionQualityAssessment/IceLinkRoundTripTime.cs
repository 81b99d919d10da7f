/*
 * Smooths round-trip times from RTCP report blocks and keeps a separate filter for each
 * synchronization source. Readers ask RoundTripTimeFilterManager for a source's current value and
 * pass a fallback for sources with no filter yet. IceLinkRoundTripTimeFilter is one filter kind.
 * It keeps a moving average and variance whose weight on history grows with the sample count. It
 * reports the largest sample since the last reset. Runs of outlying samples replace its history.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Common;
using FM.IceLink;

namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
    internal class IceLinkRoundTripTimeFilter : RoundTripTimeFilter
    {
        private string _LogScope;
        private bool _GotNonZeroUpdate;
        /// <summary>
        /// Running mean and variance in milliseconds; samples in an unfinished jump run are rolled
        /// back out of them in Update.
        /// </summary>
        private double _AvgRoundTripTime;
        private double _VarRoundTripTime;
        /// <summary>
        /// What RoundTripTime reports: the largest clamped sample since Reset or the last jump or
        /// drift rebuild, not the average.
        /// </summary>
        private int _MaxRoundTripTime;
        /// <summary>
        /// With count n the new average is (n-1)/n × old + 1/n × sample; the cap of 35 keeps the
        /// newest sample's weight at 1/35 or more.
        /// </summary>
        private int _FiltFactCount;
        private const int _FiltFactMax = 35;
        private const double _JumpStdDevs = 2.5d;
        private const double _DriftStdDevs = 3.5d;
        private const int MaxDriftJumpCount = 5;
        /// <summary>
        /// Signed: positive counts samples below the average, negative counts samples above it; a
        /// sample on the other side restarts the count.
        /// </summary>
        private int _JumpCount;
        private int _DriftCount;
        /// <summary>
        /// Equals the buffer length, so buffer indexes taken while a run is below this count stay
        /// in range.
        /// </summary>
        private const int _DetectThreshold = 5;
        private static FM.IceLink.ILog _log = FM.IceLink.Log.GetLogger(typeof(RoundTripTimeFilter));

        public override int RoundTripTime => _MaxRoundTripTime;
        int[] _JumpBuffer = new int[MaxDriftJumpCount];
        int[] _DriftBuffer = new int[MaxDriftJumpCount];

        private readonly List<int> _diagnostic = new List<int>();

        public IceLinkRoundTripTimeFilter(string logScope)
        {
            _LogScope = logScope;
            Reset();
        }

        public void Reset()
        {
            _GotNonZeroUpdate = false;
            _AvgRoundTripTime = 0d;
            _VarRoundTripTime = 0d;
            _MaxRoundTripTime = 0;
            _FiltFactCount = 1;
            _JumpCount = 0;
            _DriftCount = 0;

            for (var i = 0; i < _JumpBuffer.Length; i++)
            {
                _JumpBuffer[i] = 0;
            }

            for (var i = 0; i < _DriftBuffer.Length; i++)
            {
                _DriftBuffer[i] = 0;
            }

        }

        /// <summary>
        /// Leading zeros are ignored until the first non-zero sample; later zeros are used. Samples
        /// are clamped to 3000 ms. Example after Reset: 80 ms gets history weight 0, so the average
        /// is 80 and the variance 0. Then 100 ms gets weight 0.5, giving an average of 90 and a
        /// variance of 0.5 × (100 − 90)² = 50.
        /// </summary>
        public override void Update(int roundTripTime)
        {
            if (!_GotNonZeroUpdate)
            {
                if (roundTripTime == 0)
                    return;

                _GotNonZeroUpdate = true;
            }
            
            _diagnostic.Add(roundTripTime);

            if (roundTripTime > 3000)
                roundTripTime = 3000;

            var filtFact = 0.0;
            if (_FiltFactCount > 1)
                filtFact = (_FiltFactCount - 1) / (double)_FiltFactCount;

            _FiltFactCount++;
            if (_FiltFactCount > _FiltFactMax)
                _FiltFactCount = _FiltFactMax;

            var avgRoundTripTime = _AvgRoundTripTime;
            var varRoundTripTime = _VarRoundTripTime;
            _AvgRoundTripTime = filtFact * _AvgRoundTripTime + (1.0d - filtFact) * roundTripTime;
            _VarRoundTripTime = filtFact * _VarRoundTripTime + (1.0d - filtFact) * (roundTripTime - _AvgRoundTripTime) * (roundTripTime - _AvgRoundTripTime);
            _MaxRoundTripTime = MathAssistant.Max(roundTripTime, _MaxRoundTripTime);

            // JumpDetection returns false only while a jump run is unfinished; short-circuiting
            // then skips DriftDetection, and the rollback below still leaves the sample in the
            // maximum.
            if (JumpDetection(roundTripTime) && DriftDetection(roundTripTime))
                return;

            _AvgRoundTripTime = avgRoundTripTime;
            _VarRoundTripTime = varRoundTripTime;
        }

        /// <summary>
        /// Runs after the average has taken in the sample; diff ≥ 0 means the sample is at or below
        /// the average. When a run reaches five, average and maximum are rebuilt from those five
        /// samples and the variance is kept. The count restarts at 6, so the next sample gets
        /// weight 1/6.
        /// </summary>
        private bool JumpDetection(int roundTripTime)
        {
            var diff = _AvgRoundTripTime - roundTripTime;
            if (MathAssistant.Abs(diff) > _JumpStdDevs * MathAssistant.Sqrt(_VarRoundTripTime))
            {
                var jumpSign = (diff >= 0 ? 1 : -1);
                var jumpCountSign = (_JumpCount >= 0 ? 1 : -1);
                if (jumpSign != jumpCountSign)
                {
                    _JumpCount = 0;
                }
                if (MathAssistant.Abs(_JumpCount) < _DetectThreshold)
                {
                    _JumpBuffer[MathAssistant.Abs(_JumpCount)] = roundTripTime;
                    _JumpCount += (diff >= 0 ? 1 : -1);
                }
                if (MathAssistant.Abs(_JumpCount) < _DetectThreshold)
                    return false;
                ShortRoundTripTimeFilter(_JumpBuffer, MathAssistant.Abs(_JumpCount));
                _FiltFactCount = MaxDriftJumpCount + 1;
                _JumpCount = 0;
                if (_log.IsVerboseEnabled)
                    _log.Verbose(_LogScope, "Detected a round-trip-time jump.");
            }
            else
                _JumpCount = 0;
            return true;
        }

        /// <summary>
        /// Counts consecutive samples with the maximum more than 3.5 deviations above the average,
        /// for instance after a single spike. Five in a row rebuild average and maximum from those
        /// samples, which drops the old peak. It always returns true.
        /// </summary>
        private bool DriftDetection(int roundTripTime)
        {
            if (_MaxRoundTripTime - _AvgRoundTripTime > _DriftStdDevs * MathAssistant.Sqrt(_VarRoundTripTime))
            {
                if (_DriftCount < _DetectThreshold)
                {
                    _DriftBuffer[_DriftCount] = roundTripTime;
                    _DriftCount++;
                }
                if (_DriftCount >= _DetectThreshold)
                {
                    ShortRoundTripTimeFilter(_DriftBuffer, _DriftCount);
                    _FiltFactCount = MaxDriftJumpCount + 1;
                    _DriftCount = 0;
                    if (_log.IsVerboseEnabled)
                        _log.Verbose(_LogScope, "Detected a round-trip-time drift.");
                }
            }
            else
                _DriftCount = 0;
            return true;
        }

        /// <summary>
        /// Replaces maximum and average with those of the first length buffered samples; the
        /// variance is left unchanged.
        /// </summary>
        private void ShortRoundTripTimeFilter(int[] buffer, int length)
        {
            if (length == 0)
                return;
            _MaxRoundTripTime = 0;
            _AvgRoundTripTime = 0.0d;
            for (int index = 0; index < length; ++index)
            {
                if (buffer[index] > _MaxRoundTripTime)
                    _MaxRoundTripTime = buffer[index];
                _AvgRoundTripTime += buffer[index];
            }
            _AvgRoundTripTime /= length;
        }
    }

    internal sealed class RoundTripTimeFilterManager
    {
        public RoundTripTimeFilterManager(RoundTripTimeFilter.FilterType type = RoundTripTimeFilter.FilterType.CALBEREL)
        {
            _type = type;
        }

        public RoundTripTimeFilter TryGetFilter(long synchronizationSource)
        {
            if (_filters.TryGetValue(synchronizationSource, out var filter))
                return filter;
            return null;
        }

        /// <summary>
        /// Returns the filter's RoundTripTime, or fallback when no report block for that source has
        /// arrived.
        /// </summary>
        public int TryGetRoundTripTime(long synchronizationSource, int fallback = -1)
        {
            if (_filters.TryGetValue(synchronizationSource, out var filter))
                return filter.RoundTripTime;
            return fallback;
        }

        /// <summary>
        /// Feeds the RTCP report blocks among the raised control frames to the filter of the
        /// stream each block reports on, creating that filter on its first block.
        /// </summary>
        public void ProcessOnRaiseControlFrames(MediaControlFrame[] frames)
        {
            if (frames == null)
                return;

            // One timestamp is taken per call and shared by every report block in the batch.
            var transportSystemTimestamp = ManagedStopwatch.GetTimestamp();
            // Frames whose ReportBlocks is null contribute nothing, and null blocks are skipped
            // below.
            foreach (var reportBlock in frames.OfType<ReportControlFrame>().SelectMany(f => f.ReportBlocks ?? new ReportBlock[0]))
            {
                if (reportBlock != null)
                    _filters.GetOrAdd(reportBlock.SynchronizationSource, CreateFilter).ProcessReportBlock(reportBlock, transportSystemTimestamp);
            }
        }

        private readonly RoundTripTimeFilter.FilterType _type;
        /// <summary>
        /// Entries are never removed, so each source's filter lives as long as the manager.
        /// </summary>
        private readonly ConcurrentDictionary<long, RoundTripTimeFilter> _filters = new ConcurrentDictionary<long, RoundTripTimeFilter>();

        private RoundTripTimeFilter CreateFilter(long synchronizationSource)
        {
            return RoundTripTimeFilter.Construct(_type, 0L);
        }
    }
}
