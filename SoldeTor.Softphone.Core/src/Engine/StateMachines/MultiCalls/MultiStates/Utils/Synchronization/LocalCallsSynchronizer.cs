/*
 * Reconciles the local per-call state machines with the call list reported by the server. Server
 * calls go into a concurrent dictionary keyed by call Guid, and each local call claims and removes
 * its own server entry. The result is sent to that call's machine as an event: EventHubConnected
 * when states and capabilities already match, DisconnectingCall when the server has no such call
 * or the state pair calls for removal, and CallStateChanged with the server state otherwise.
 * Server calls left unclaimed are returned to the caller. Cancellation is checked at each step;
 * once cancelled, no further events are sent and an empty list is returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization
{
    internal class LocalCallsSynchronizer : SynchronizerBase, ILocalCallsSynchronizer
    {
        private readonly IStatesMatcher _statesMatcher;

        public LocalCallsSynchronizer(IMonoMachinesCollection machines)
            : this(machines, new StatesMatcher())
        {
        }

        public LocalCallsSynchronizer(IMonoMachinesCollection machines, IStatesMatcher statesMatcher)
            : base(machines)
        {
            _statesMatcher = statesMatcher ?? throw new ArgumentNullException(nameof(statesMatcher));
        }

        /// <inheritdoc />
        public async Task<IList<CallInfo>> SynchronizeAsync(IEnumerable<ICall> local, IEnumerable<CallInfo> server, CancellationToken token)
        {
            // ToDictionary throws if two server calls share a CallGuid.
            var concurrentServer = new ConcurrentDictionary<Guid, CallInfo>(server.ToDictionary(k => k.CallGuid, v => v));

            if (token.IsCancellationRequested)
            {
                return new List<CallInfo>();
            }

            await SynchronizeAsync(local, concurrentServer, token);

            // Example: with local calls A and B and server calls A and C, A is claimed and
            // handled, B is not on the server and is disconnected, and only C is returned.
            return token.IsCancellationRequested
                ? new List<CallInfo>()
                : concurrentServer.Values.ToList();
        }

        internal virtual Task SynchronizeAsync(IEnumerable<ICall> local, ConcurrentDictionary<Guid, CallInfo> server, CancellationToken token)
        {
            var tasks = new List<Task>();
            foreach (var call in local)
            {
                if (token.IsCancellationRequested)
                {
                    // On cancellation, no more calls are queued, and only the calls already
                    // started are awaited.
                    return Task.WhenAll(tasks);
                }

                tasks.Add(SynchronizeAsync(call, server, token));
            }

            return Task.WhenAll(tasks);
        }

        internal virtual Task SynchronizeAsync(ICall local, ConcurrentDictionary<Guid, CallInfo> server, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            // TryRemove claims each server entry at most once, so what stays in the dictionary is
            // the set of unmatched server calls.
            if (!server.TryRemove(local.Id, out var serverInfo))
            {
                return RemoveLocalAsync(local, token);
            }

            return SynchronizeAsync(local, serverInfo, token);
        }

        internal virtual Task SynchronizeAsync(ICall local, CallInfo server, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            // A state match alone is not enough; capabilities must also be equal, or the call goes
            // on to the remove-or-change decision.
            return AreEqualStates(local, server)
                ? ConnectLocalAsync(local, token)
                : SynchronizeAsync(local, server.State, server.Capabilities, token);
        }

        internal virtual Task SynchronizeAsync(ICall local, CallState server, CallCapability capabilities, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            return IsToRemoving(local, server)
                ? RemoveLocalAsync(local, token)
                : ChangeCallStateAsync(local, server, capabilities, token);
        }

        internal virtual bool AreEqualStates(ICall local, CallInfo server)
        {
            // Compares the local machine's current state, not the call object, with the server
            // state.
            return _statesMatcher.IsMatch(Machines[local.Id].CurrentState, server.State) &&
                   (local.Capabilities == server.Capabilities);
        }

        internal virtual Task HandleEventLocalAsync(ICall local, EventNames eventName, ICallEvent param, CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                Machines[local.Id].HandleEventAsync(eventName, param);
            }

            return Task.CompletedTask;
        }

        internal virtual Task ConnectLocalAsync(ICall local, CancellationToken token)
        {
            return HandleEventLocalAsync(local, EventNames.EventHubConnected, new CallEvent { CallId = local.Id }, token);
        }

        internal virtual Task RemoveLocalAsync(ICall local, CancellationToken token)
        {
            return HandleEventLocalAsync(local, EventNames.DisconnectingCall, new CallEvent { CallId = local.Id }, token);
        }

        internal virtual Task ChangeCallStateAsync(ICall local, CallState state, CallCapability capabilities, CancellationToken token)
        {
            return HandleEventLocalAsync(
                local,
                EventNames.CallStateChanged,
                new CallStateChangedEvent(local.Id, state, capabilities),
                token);
        }

        internal virtual bool IsToRemoving(ICall local, CallState server)
        {
            // StatesMatcher decides removal from the machine's current state and the server state.
            return _statesMatcher.IsMatchToRemoving(Machines[local.Id].CurrentState, server);
        }
    }
}
