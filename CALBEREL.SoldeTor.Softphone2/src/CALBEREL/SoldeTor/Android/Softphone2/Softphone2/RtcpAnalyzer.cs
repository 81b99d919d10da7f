/*
 * Keeps a private dictionary mapping long keys to long values.
 */
using System.Collections.Generic;

namespace CALBEREL.SoldeTor.Android.Softphone2.Softphone2
{
    public class RtcpAnalyzer
    {
        private Dictionary<long, long> _packetNumbers = new Dictionary<long, long>();
    }
}
