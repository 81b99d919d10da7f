/*
 * Smooths round-trip time samples by reporting the median of each accepted sample together with
 * the earlier samples still held in a queue. Update drops non-positive input, caps it, computes
 * the median, then stores the sample and trims the queue.
 */
using System.Collections.Generic;
using System.Linq;

namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
    internal class CALBERELRoundTripTimeFilter : RoundTripTimeFilter
    {
        #region Fields

        private const int _filterCount = 5;

        private int _roundTripTime;
        private readonly Queue<int> _filter = new Queue<int>();
        #endregion


        #region Public properties

        public override int RoundTripTime { get { return _roundTripTime; } }
        #endregion

        #region Public members

        public override void Update(int roundTripTime)
        {
            // Zero or negative samples leave both the reported value and the history unchanged.
            if (roundTripTime <= 0) { return; }
            if (roundTripTime > 4000) { roundTripTime = 4000; }
            // Example: history 100, 200, 300 and new 150 sort to 100, 150, 200, 300, giving (200 +
            // 150) / 2 = 175.
            _roundTripTime = ToMedian(roundTripTime, _filter);
            _filter.Enqueue(roundTripTime);
            // Trimming to below four leaves at most three earlier samples after each update.
            while (_filter.Count >= _filterCount - 1) { _filter.Dequeue(); }
        }

        #endregion

        #region Private members

        private static int ToMedian (int value, IEnumerable<int> sequence)
        {
            if (sequence != null && sequence.Any ()) {
                var list = sequence.ToList ();
                list.Add (value);
                list.Sort ();
                // Integer division truncates the averaged middle values.
                if (list.Count % 2 == 0) {
                    var medianIndex = list.Count / 2;
                    if (list.Count > 4) {
                        return (list[medianIndex + 1] + list[medianIndex] + list[medianIndex - 1] + list[medianIndex - 2]) / 4;
                    }
                    return (list[medianIndex] + list[medianIndex - 1]) / 2;
                }
            
                var medianIndex2 = list.Count / 2;
                if (list.Count > 4) {
                    return (list[medianIndex2 + 1] + list[medianIndex2] + list[medianIndex2 - 1]) / 3;
                }
                return list[medianIndex2];
            }

            // With no history the sample itself is returned.
            return value;
        }
        #endregion
    }
}
