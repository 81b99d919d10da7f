/*
 * Three static switches translate media-library connection, ICE and stream states into the call's
 * enums, case by case. No state is kept between calls, and any value without its own case becomes
 * New.
 */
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
        public static WebRTCState MapConnectionStateToCallState(FM.IceLink.ConnectionState state)
        {
            // Every library state except Connecting keeps its own meaning. Initializing, Failing
            // and Closing are given Connection-prefixed names, and any unlisted value maps to New.
            switch (state)
            {
                case FM.IceLink.ConnectionState.Initializing:
                    return WebRTCState.ConnectionInitializing;
                case FM.IceLink.ConnectionState.Connecting:
                    return WebRTCState.IceConnectionChecking;
                case FM.IceLink.ConnectionState.Connected:
                    return WebRTCState.Connected;
                case FM.IceLink.ConnectionState.Failing:
                    return WebRTCState.ConnectionFailing;
                case FM.IceLink.ConnectionState.Failed:
                    return WebRTCState.ConnectionFailed;
                case FM.IceLink.ConnectionState.Closing:
                    return WebRTCState.ConnectionClosing;
                case FM.IceLink.ConnectionState.Closed:
                    return WebRTCState.Closed;
                // An unlisted state returns New instead of raising, so this mapping never fails.
                default:
                    return WebRTCState.New;
            }
        }

        /// <summary>
        /// Only Checking, Connected, Failed and Closed are carried over one-to-one. Every other ICE
        /// state the library reports is published as New.
        /// </summary>
        public static IceConnectionState MapIceConnectionStateToCallConnectionState(FM.IceLink.IceConnectionState state)
        {
            switch (state)
            {
                case FM.IceLink.IceConnectionState.Checking:
                    return IceConnectionState.Checking;
                case FM.IceLink.IceConnectionState.Connected:
                    return IceConnectionState.Connected;
                case FM.IceLink.IceConnectionState.Failed:
                    return IceConnectionState.Failed;
                case FM.IceLink.IceConnectionState.Closed:
                    return IceConnectionState.Closed;
                // Here New also stands for every library ICE state not named above, so callers
                // cannot tell such a state from a connection that has not started.
                default:
                    return IceConnectionState.New;
            }
        }

        /// <summary>
        /// Stream states map name for name, seven to seven, and any other value maps to New.
        /// </summary>
        public static CallStreamState MapStreamStateToCallStreamState(FM.IceLink.StreamState state)
        {
            switch (state)
            {
                case FM.IceLink.StreamState.Initializing:
                    return CallStreamState.Initializing;
                case FM.IceLink.StreamState.Connecting:
                    return CallStreamState.Connecting;
                case FM.IceLink.StreamState.Connected:
                    return CallStreamState.Connected;
                case FM.IceLink.StreamState.Failing:
                    return CallStreamState.Failing;
                case FM.IceLink.StreamState.Failed:
                    return CallStreamState.Failed;
                case FM.IceLink.StreamState.Closing:
                    return CallStreamState.Closing;
                case FM.IceLink.StreamState.Closed:
                    return CallStreamState.Closed;
                default:
                    return CallStreamState.New;
            }
        }
    }
}
