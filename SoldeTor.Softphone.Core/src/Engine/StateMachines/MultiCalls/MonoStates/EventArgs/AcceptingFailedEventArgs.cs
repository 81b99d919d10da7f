/*
 * Marks a failed accept and carries only the call id inherited from CallEvent.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs
{
    public class AcceptingFailedEventArgs : CallEvent
    {
    }
}
