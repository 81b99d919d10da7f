/*
 * Common base for the call synchronizers; it holds the shared collection of per-call state
 * machines and rejects a null one.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization
{
    internal abstract class SynchronizerBase
    {
        protected SynchronizerBase(IMonoMachinesCollection machines)
        {
            Machines = machines ?? throw new ArgumentNullException(nameof(machines));
        }

        protected IMonoMachinesCollection Machines { get; }
    }
}
