/*
 * Creates local call machines for server calls that have no local counterpart. Only calls the
 * server reports in the Signalling state get a machine, built from an InboundCallCreatedParam
 * copied from the server data; calls in any other state are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.TransitionParams;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization
{
    internal class ServerCallsSynchronizer : SynchronizerBase, IServerCallsSynchronizer
    {
        public ServerCallsSynchronizer(IMonoMachinesCollection machines)
            : base(machines)
        {
        }

        /// <inheritdoc />
        public Task SynchronizeAsync(IList<CallInfo> server, CancellationToken token)
        {
            // The PLINQ projection starts the per-call tasks in parallel, and WhenAll waits for
            // all of them.
            var tasks = server
                .AsParallel()
                .Select(c => SynchronizeAsync(c, token));

            return Task.WhenAll(tasks);
        }

        internal virtual Task SynchronizeAsync(CallInfo server, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            return server.State != CallState.Signalling
                ? Task.CompletedTask
                : CreateCallStateMachineAsync(server, token);
        }

        internal virtual Task CreateCallStateMachineAsync(CallInfo server, CancellationToken token)
        {
            var param = new InboundCallCreatedParam
            {
                CallId = server.CallGuid,
                SdpDataXcc = server.SdpDataXcc,
                Number = server.PartnerNumber,
                PartnerName = server.PartnerName,
                PartnerContactId = server.PartnerContactId,
                Capabilities = server.Capabilities,
                StunTurnServers = server.StunTurnServers?.ToArray()
            };
            // Cancellation is checked again after the parameter is built, just before the machine
            // is added.
            return token.IsCancellationRequested
                ? Task.CompletedTask
                : Machines.AddAsync(param);
        }
    }
}
