/*
 * Pairs when an RTCP report arrived with the highest packet sequence number it carried.
 */
using System;

namespace CALBEREL.SoldeTor.Android.Softphone2.Softphone2
{
    public class RtcpData
    {
        public RtcpData(DateTime receivedAt, long highestPacketSequenceNumber)
        {
            ReceivedAt = receivedAt;
            HighestPacketSequenceNumber = highestPacketSequenceNumber;
        }

        public DateTime ReceivedAt { get; set; }

        public long HighestPacketSequenceNumber { get; set; }
    }
}
