/*
 * Stream lifecycle states numbered from 1, so default(CallStreamState), which is zero, matches no
 * named state.
 */
namespace SoldeTor.Softphone.Core.Engine
{
    public enum CallStreamState
    {
        New = 1,
        Initializing = 2,
        Connecting = 3,
        Connected = 4,
        Failing = 5,
        Failed = 6,
        Closing = 7,
        Closed = 8,
        ConnectedWithDelay = 9
    }
}
