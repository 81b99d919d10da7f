using global::SoldeTor.Softphone.Core.Engine;

namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// Maps the states of the media library onto the call's own state enums.
    /// </summary>
    internal static class IceLinkMapper
    {
        /// <summary>
        /// Connecting is reported as IceConnectionChecking, which the call does not publish, so a
        /// connection falling back from connected to connecting leaves the call state as it is.
        /// </summary>
        public static WebRTCState MapConnectionStateToCallState(VALMEBEX.IceLink.ConnectionState state)
        {
            switch (state)
            {
                case VALMEBEX.IceLink.ConnectionState.Initializing:
                    return WebRTCState.ConnectionInitializing;
                case VALMEBEX.IceLink.ConnectionState.Connecting:
                    return WebRTCState.IceConnectionChecking;
                case VALMEBEX.IceLink.ConnectionState.Connected:
                    return WebRTCState.Connected;
                case VALMEBEX.IceLink.ConnectionState.Failing:
                    return WebRTCState.ConnectionFailing;
                case VALMEBEX.IceLink.ConnectionState.Failed:
                    return WebRTCState.ConnectionFailed;
                case VALMEBEX.IceLink.ConnectionState.Closing:
                    return WebRTCState.ConnectionClosing;
                case VALMEBEX.IceLink.ConnectionState.Closed:
                    return WebRTCState.Closed;
                default:
                    return WebRTCState.New;
            }
        }

        public static IceConnectionState MapIceConnectionStateToCallConnectionState(VALMEBEX.IceLink.IceConnectionState state)
        {
            switch (state)
            {
                case VALMEBEX.IceLink.IceConnectionState.Checking:
                    return IceConnectionState.Checking;
                case VALMEBEX.IceLink.IceConnectionState.Connected:
                    return IceConnectionState.Connected;
                case VALMEBEX.IceLink.IceConnectionState.Failed:
                    return IceConnectionState.Failed;
                case VALMEBEX.IceLink.IceConnectionState.Closed:
                    return IceConnectionState.Closed;
                default:
                    return IceConnectionState.New;
            }
        }

        public static CallStreamState MapStreamStateToCallStreamState(VALMEBEX.IceLink.StreamState state)
        {
            switch (state)
            {
                case VALMEBEX.IceLink.StreamState.Initializing:
                    return CallStreamState.Initializing;
                case VALMEBEX.IceLink.StreamState.Connecting:
                    return CallStreamState.Connecting;
                case VALMEBEX.IceLink.StreamState.Connected:
                    return CallStreamState.Connected;
                case VALMEBEX.IceLink.StreamState.Failing:
                    return CallStreamState.Failing;
                case VALMEBEX.IceLink.StreamState.Failed:
                    return CallStreamState.Failed;
                case VALMEBEX.IceLink.StreamState.Closing:
                    return CallStreamState.Closing;
                case VALMEBEX.IceLink.StreamState.Closed:
                    return CallStreamState.Closed;
                default:
                    return CallStreamState.New;
            }
        }
    }
}
