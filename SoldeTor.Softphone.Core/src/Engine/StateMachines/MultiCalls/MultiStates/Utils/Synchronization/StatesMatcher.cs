/*
 * Decides how a local call machine state relates to a server call state. IsMatch lists, for each
 * local state, the server states it counts as equal, and any local state not listed never matches.
 * IsMatchToRemoving is true when the server state, the local state, or one of two specific pairs
 * shows that the local call should be disconnected rather than moved to the server state.
 */
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization
{
    /// <inheritdoc />
    internal class StatesMatcher : IStatesMatcher
    {
        /// <inheritdoc />
        public bool IsMatch(MonoState local, CallState server)
        {
            switch (local)
            {
                case MonoState.Dialing:
                    // Example: local Dialing matches server Dialing or New, but not Signalling.
                    return server == CallState.Dialing || server == CallState.New;

                case MonoState.Rejecting:
                case MonoState.Disconnecting:
                    return server == CallState.Disconnected;

                case MonoState.Signaling:
                case MonoState.Accepting:
                    return server == CallState.Signalling;

                case MonoState.Connected:
                case MonoState.Holding:
                    return server == CallState.Connected;

                case MonoState.Repair:
                    return server == CallState.Connected || server == CallState.OnHold;

                case MonoState.Busy:
                    return server == CallState.Busy;

                case MonoState.Idle:
                    return server == CallState.Idle;

                case MonoState.Initiating:
                    return server == CallState.New;

                case MonoState.OnHold:
                case MonoState.Unholding:
                    return server == CallState.OnHold;

                case MonoState.Error:
                    return server == CallState.Failed;

                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public bool IsMatchToRemoving(MonoState local, CallState server)
        {
            // Example: local Connected against server OnHold is neither a match nor a removal, so
            // the synchronizer moves the call to OnHold. Local Accepting against server Signalling
            // is a match in IsMatch, so it reaches this method only when capabilities differ, and
            // then it leads to removal.
            return IsMatchServerToRemoving(server) ||
                   IsMatchLocalToRemoving(local) ||
                   (local == MonoState.Dialing && server == CallState.New) ||
                   (local == MonoState.Accepting && server == CallState.Signalling);
        }

        internal virtual bool IsMatchServerToRemoving(CallState state)
        {
            // Any of these server states causes removal regardless of the local state.
            switch (state)
            {
                case CallState.Dialing:
                case CallState.Idle:
                case CallState.New:
                case CallState.Busy:
                case CallState.Disconnected:
                case CallState.Failed:
                    return true;

                default:
                    return false;
            }
        }

        internal virtual bool IsMatchLocalToRemoving(MonoState state)
        {
            switch (state)
            {
                case MonoState.Signaling:
                case MonoState.Rejecting:
                case MonoState.Busy:
                case MonoState.Disconnecting:
                case MonoState.Idle:
                case MonoState.Error:
                    return true;

                default:
                    return false;
            }
        }
    }
}
