/*
 * Smooths round-trip-time samples with an exponential average and variance whose weight grows with
 * the sample count, and reports the largest sample seen. Update passes each sample to jump
 * detection and then drift detection. A sample outside the jump band is kept out of the average
 * until five in a row fall on the same side. Five such samples, or five in which the maximum sits
 * far above the average, rebuild the average and maximum from just those samples.
 */
namespace CALBEREL.SoldeTor.Softphone2
{
    using System.Collections.Generic;
    using FM.IceLink;

    /// <summary>
    /// Round-trip-time filter class.
    /// </summary>
    internal class IceLinkRoundTripTimeFilter : RoundTripTimeFilter
    {
        /// <summary>
        /// Sizes both buffers and equals _DetectThreshold, so indexes below the threshold always
        /// stay inside them.
        /// </summary>
        private const int MaxDriftJumpCount = 5;

        #region Fields

        private static ILog _log = Log.GetLogger(typeof(RoundTripTimeFilter));

        #region Logging
        private string _LogScope;
        #endregion

        #region Statistics
        private bool _GotNonZeroUpdate;

        private double _AvgRoundTripTime;

        private double _VarRoundTripTime;

        private int _MaxRoundTripTime;
        #endregion

        #region RoundTripTimeFilter
        private int _FiltFactCount;
        /// <summary>
        /// Caps the smoothing weight at 34/35, so each later sample still moves the average by
        /// 1/35.
        /// </summary>
        private const int _FiltFactMax = 35;

        private int[] _JumpBuffer = new int[MaxDriftJumpCount];

        /// <summary>
        /// A sample counts as a jump when it lies more than this many standard deviations from the
        /// average.
        /// </summary>
        private const double _JumpStdDevs = 2.5;

        private int[] _DriftBuffer = new int[MaxDriftJumpCount];

        /// <summary>
        /// Drift is flagged when the maximum exceeds the average by more than this many standard
        /// deviations.
        /// </summary>
        private const double _DriftStdDevs = 3.5;
        private int _JumpCount;
        private int _DriftCount;

        private const int _DetectThreshold = 5;
        #endregion

        #endregion
        /// <summary>
        /// Reports the peak sample since the last reset or rebuild, not the smoothed average.
        /// </summary>
        public override int RoundTripTime
        {
            get
            {
                return _MaxRoundTripTime;
            }
        }

        /// <summary>
        /// Diagnostic data for analysis purposes.
        /// </summary>
        private readonly List<int> _diagnostic = new List<int>();

        #region Constructors

        public IceLinkRoundTripTimeFilter(string logScope)
        {
            _LogScope = logScope;
            Reset();
        }

        #endregion

        #region Methods

        public void Reset()
        {
            _GotNonZeroUpdate = false;
            _AvgRoundTripTime = 0;
            _VarRoundTripTime = 0;
            _MaxRoundTripTime = 0;
            // A count of 1 gives the next accepted sample a weight of 0. The average then starts
            // at that sample and the variance starts at 0.
            _FiltFactCount = 1;
            _JumpCount = 0;
            _DriftCount = 0;
            for (var i = 0; i < _JumpBuffer.Length; ++i)
            {
                _JumpBuffer[i] = 0;
            }
            for (var i = 0; i < _DriftBuffer.Length; ++i)
            {
                _DriftBuffer[i] = 0;
            }
        }

        public override void Update(int roundTripTime)
        {
            // discard initial updates with 0 RTT that indicate failure to gather RTT data.
            if (!_GotNonZeroUpdate)
            {
                if (roundTripTime == 0)
                {
                    return;
                }
                _GotNonZeroUpdate = true;
            }
            // Stores the raw value, before the clamp below.
            _diagnostic.Add(roundTripTime);

            // Clamp RTTs.
            if (roundTripTime > 3000)
            {
                roundTripTime = 3000;
            }

            // Compute filter factor.
            double filtFact = 0;
            if (_FiltFactCount > 1)
            {
                // For example, a count of 2 gives 1/2 and a count of 4 gives 3/4.
                filtFact = (double)(_FiltFactCount - 1) / (double)_FiltFactCount;
            }
            _FiltFactCount++;
            if (_FiltFactCount > _FiltFactMax)
            {
                _FiltFactCount = _FiltFactMax;
            }

            // Update average, variance, and max.
            double avgRoundTripTimePrev = _AvgRoundTripTime;
            double varRoundTripTimePrev = _VarRoundTripTime;
            _AvgRoundTripTime = (filtFact * _AvgRoundTripTime) + ((1 - filtFact) * (double)roundTripTime);
            // The deviation is taken against the average that already includes this sample.
            _VarRoundTripTime = (filtFact * _VarRoundTripTime) + ((1 - filtFact) * ((double)roundTripTime - _AvgRoundTripTime) * ((double)roundTripTime - _AvgRoundTripTime));
            // The maximum is not rolled back below, so even a held-back outlier raises it.
            _MaxRoundTripTime = MathAssistant.Max(roundTripTime, _MaxRoundTripTime);

            if (JumpDetection(roundTripTime))
            {
                if (DriftDetection(roundTripTime))
                {
                    return;
                }
            }
            // Reached only when JumpDetection returns false, so a pending outlier leaves the
            // average and variance as they were.
            _AvgRoundTripTime = avgRoundTripTimePrev;
            _VarRoundTripTime = varRoundTripTimePrev;
        }

        private bool JumpDetection(int roundTripTime)
        {
            // A positive excess means the sample is below the average, and a negative one means it
            // is above.
            double excess = _AvgRoundTripTime - roundTripTime;
            if (MathAssistant.Abs(excess) > _JumpStdDevs * MathAssistant.Sqrt(_VarRoundTripTime))
            {
                int jumpSign = (excess >= 0) ? 1 : -1;
                // A count of 0 counts as positive, so a first upward jump resets 0 to 0 and then
                // counts down to -1.
                int jumpCountSign = (_JumpCount >= 0) ? 1 : -1;
                if (jumpSign != jumpCountSign)
                {
                    _JumpCount = 0;
                }
                if (MathAssistant.Abs(_JumpCount) < _DetectThreshold)
                {
                    // Samples fill slots 0 to 4 in arrival order. The sign of the count holds the
                    // direction.
                    _JumpBuffer[MathAssistant.Abs(_JumpCount)] = roundTripTime;
                    _JumpCount += jumpSign;
                }
                if (MathAssistant.Abs(_JumpCount) < _DetectThreshold)
                {
                    return false;
                }
                ShortRoundTripTimeFilter(_JumpBuffer, MathAssistant.Abs(_JumpCount));
                // A count of 6 gives the next sample a weight of 5/6, so the rebuilt average
                // settles quickly.
                _FiltFactCount = MaxDriftJumpCount + 1;
                _JumpCount = 0;
                if (_log.IsVerboseEnabled)
                {
                    _log.Verbose(_LogScope, "Detected a round-trip-time jump.");
                }
            }
            else
            {
              // One sample inside the band breaks the run, so a jump needs five consecutive
              // outliers.
              _JumpCount = 0;
            }
            return true;
        }

        private bool DriftDetection(int roundTripTime)
        {
            // Drift counts samples only while the peak stays high. Any sample where the gap closes
            // clears the count.
            if (_MaxRoundTripTime - _AvgRoundTripTime > _DriftStdDevs * MathAssistant.Sqrt(_VarRoundTripTime))
            {
                if (_DriftCount < _DetectThreshold)
                {
                	_DriftBuffer[_DriftCount] = roundTripTime;
                	_DriftCount += 1;
                }
                if (_DriftCount >= _DetectThreshold)
                {
                	ShortRoundTripTimeFilter(_DriftBuffer, _DriftCount);
                	_FiltFactCount = MaxDriftJumpCount + 1;
                	_DriftCount = 0;
                	if (_log.IsVerboseEnabled)
                	{
                		_log.Verbose(_LogScope, "Detected a round-trip-time drift.");
                	}
                }
            }
            else
            {
               _DriftCount = 0;
            }

            // Always true, so the decision to keep the update rests on jump detection alone.
            return true;
        }

        private void ShortRoundTripTimeFilter(int[] buffer, int length)
        {
            if (length == 0)
            {
                return;
            }
            // The variance is left as it was. Buffered samples 100, 120, 110, 130 and 140 give a
            // maximum of 140 and an average of 120.
            _MaxRoundTripTime = 0;
            _AvgRoundTripTime = 0;
            for (var i = 0; i < length; ++i)
            {
                if (buffer[i] > _MaxRoundTripTime)
                {
                    _MaxRoundTripTime = buffer[i];
                }
                _AvgRoundTripTime += buffer[i];
            }
            _AvgRoundTripTime /= (double)length;
        }
        #endregion
    }
}
