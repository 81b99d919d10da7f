/*
 * Request to redirect a call to another number. TargetPhoneNumber is fixed in the constructor,
 * which also sets CallId from callGuid.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs
{
    public class RedirectEventArgs : CallEvent
    {
        public string TargetPhoneNumber { get; }

        public RedirectEventArgs(Guid callGuid, string targetPhoneNumber)
        {
            CallId = callGuid;
            TargetPhoneNumber = targetPhoneNumber;
        }
    }
}
