/*
 * Wraps the base collection's two add operations in a one-slot SemaphoreSlim. Each call waits up
 * to five seconds for the slot, runs the base method and releases the slot in finally.
 */
using System;
using System.Threading;
using SoldeTor.Softphone.Core.Engine;

namespace CALBEREL.SoldeTor.Android.Softphone2 {
    public class CallCollectionDroid : CallCollection {
        /// <summary>
        /// An initial count of 1 lets one caller at a time hold the slot.
        /// </summary>
        readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public override (ICall call, CallChangeActionType changeType) AddCall(Guid newCallId, Func<Guid, ICall> callFactory, System.Func<ICall, ICall> updatePartner = null) {
            try {
                this._semaphore.Wait(5000);
                return base.AddCall(newCallId, callFactory, updatePartner);
            } finally {
                this._semaphore.Release(1);
            }
        }

        public override (ICall call, CallChangeActionType changeType) TryAddCall(Guid newCallId, Func<Guid, ICall> callFactory, Func<ICall, ICall> updatePartner = null) {
            try {
                this._semaphore.Wait(5000);
                return base.TryAddCall(newCallId, callFactory, updatePartner);
            } finally {
                this._semaphore.Release(1);
            }
        }
    }
}
