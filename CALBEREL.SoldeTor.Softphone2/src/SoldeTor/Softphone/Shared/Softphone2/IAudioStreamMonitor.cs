using System;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// Observes audio streams of a call, i.e. send and receive frames, and reports first received frame.
    /// </summary>
    public interface IAudioStreamMonitor
    {
        /// <summary>
        /// Fires when the first audio frame is received.
        /// </summary>
        event EventHandler FirstFrameReceived;

        /// <summary>
        /// Fires when delayed report has been received for some period of time.
        /// </summary>
        event EventHandler DelayedReportBlocks;
    }
}
