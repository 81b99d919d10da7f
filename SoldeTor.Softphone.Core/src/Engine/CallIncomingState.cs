namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// Where an incoming call is in the user's accept or reject flow.
    /// </summary>
    public enum CallIncomingState
    {
        /// <summary>
        /// not in incoming state
        /// </summary>
        None,
        /// <summary>
        /// showing incoming call info, user has to take a action
        /// </summary>
        Signaling,
        /// <summary>
        /// user has accepted the incoming call
        /// </summary>
        Accepted,
        /// <summary>
        /// user has rejected the incoming call
        /// </summary>
        Rejected,
        Ringing = Signaling,
        /// <summary>
        /// The incoming call could not be set up.
        /// </summary>
        Failed
    }
}
