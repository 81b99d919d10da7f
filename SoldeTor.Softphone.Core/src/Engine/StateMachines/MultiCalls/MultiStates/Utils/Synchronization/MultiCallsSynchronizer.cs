/*
 * Runs a full reconciliation in two steps. First the local synchronizer updates or disconnects
 * every local call machine against the server list. Then only the server calls it left unmatched
 * go to the server synchronizer, which may create new machines for them. The order matters,
 * because otherwise the second step would also see calls that already have a local machine.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization
{
    internal class MultiCallsSynchronizer : SynchronizerBase, IMultiCallsSynchronizer
    {
        private readonly ILocalCallsSynchronizer _localSynchronizer;
        private readonly IServerCallsSynchronizer _serverSynchronizer;

        /// <summary>
        /// Both synchronizers share this instance's machine collection.
        /// </summary>
        public MultiCallsSynchronizer(IMonoMachinesCollection callMachines)
            : this(
                callMachines,
                new LocalCallsSynchronizer(callMachines),
                new ServerCallsSynchronizer(callMachines))
        {
        }

        public MultiCallsSynchronizer(IMonoMachinesCollection callMachines, ILocalCallsSynchronizer localSynchronizer, IServerCallsSynchronizer serverSynchronizer)
            : base(callMachines)
        {
            _localSynchronizer = localSynchronizer ?? throw new ArgumentNullException(nameof(localSynchronizer));
            _serverSynchronizer = serverSynchronizer ?? throw new ArgumentNullException(nameof(serverSynchronizer));
        }

        /// <inheritdoc />
        public async Task SynchronizeAsync(IEnumerable<ICall> local, IEnumerable<CallInfo> server, CancellationToken token)
        {
            var localSyncResult = await _localSynchronizer
                .SynchronizeAsync(local, server, token);

            // A cancellation after the local step skips creating machines for unmatched server
            // calls.
            if (token.IsCancellationRequested)
            {
                return;
            }

            await _serverSynchronizer
                .SynchronizeAsync(localSyncResult, token);
        }
    }
}
