/*
 * Reconciles local calls with the server's calls each time the line enters Synchronizing. Entry
 * creates a CancellationTokenSource and a 10 s delayed task that cancels it, fetches the server
 * calls, and goes to NotIn, which also restarts the call service, if the fetch fails or the token
 * was cancelled. A null or empty server list clears local calls and tries to line in; otherwise
 * the synchronizer gets the local calls that have a machine plus the server list, and success
 * leads to Processing while a failure or cancellation leads to NotIn. While in this state only
 * four events are handled and any other throws.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using ObjectiveCharlie.PhoneEngine;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.DelayedTasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    /// <inheritdoc />
    internal class SynchronizingMultiHandler : CallsMultiStateHandlerBase
    {
        /// <summary>
        /// Defaults to a MultiCallsSynchronizer over the same machine collection this handler uses.
        /// </summary>
        private readonly IMultiCallsSynchronizer _synchronizer;

        public SynchronizingMultiHandler(IDependencyContainer dependencies, IMonoMachinesCollection callMachines)
            : this(dependencies, callMachines,
                   new MultiCallsSynchronizer(callMachines))
        {
        }

        /// <summary>
        /// Time budget for the whole entry sequence, fetch and synchronization included.
        /// </summary>
        private readonly TimeSpan _timeout = TimeSpan.FromSeconds(10);

        public SynchronizingMultiHandler(IDependencyContainer dependencies, IMonoMachinesCollection callMachines,
                                         IMultiCallsSynchronizer synchronizer)
            : base(dependencies, callMachines, MultiState.Synchronizing)
        {
            // The public constructor above always supplies a synchronizer, so this check matters
            // only for direct callers.
            _synchronizer = synchronizer ?? throw new ArgumentNullException(nameof(synchronizer));
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
        {
            // A new source is made on every entry, so a cancellation from an earlier entry cannot
            // affect this one.
            return OnEnterAsync(new CancellationTokenSource());
        }

        internal virtual Task<ITransition<MultiState>> OnEnterAsync(CancellationTokenSource cancel)
        {
            // Schedules cancel.Cancel after _timeout; the token is only checked, never passed to
            // the server call.
            return OnEnterAsync(cancel.Token,
                                DelayedTask.StartNew(_timeout, cancel.Cancel));
        }

        internal virtual async Task<ITransition<MultiState>> OnEnterAsync(CancellationToken token, IDelayedTask timeout)
        {
            ITransition<MultiState> transition = await OnEnterAsync(token);
            // Stop runs only after the inner chain returns, so the timer covers the fetch and the
            // synchronizer together.
            timeout.Stop();
            return transition;
        }

        internal virtual async Task<ITransition<MultiState>> OnEnterAsync(CancellationToken token)
        {
            IList<CallInfo> serverCalls;
            try
            {
                serverCalls = await GetServerCallsAsync();
            }
            catch(ExceptionSoftphoneNotFound e)
            {
                // Both catches lead to NotIn; this one only logs a distinct message when the
                // server does not know the softphone.
                LogSoftphone.Error(e, $"Synchronization failed. Softphone not found on Server");
                return await ToNotInAsync();
            }
            catch(Exception e)
            {
                LogSoftphone.Error(e, $"Synchronization failed.");
                return await ToNotInAsync();
            }

            // The token is checked only after the fetch returns: if the fetch takes 12 s, the 10 s
            // timeout has already cancelled it and the fetched list is dropped in favour of NotIn.
            return token.IsCancellationRequested
                       ? await ToNotInAsync()
                       : await OnEnterAsync(serverCalls, token);
        }

        internal virtual Task<ITransition<MultiState>> OnEnterAsync(IList<CallInfo> serverCalls, CancellationToken token)
        {
            // Local calls are not consulted here; no server calls means everything local is
            // cleared.
            if (serverCalls is null || serverCalls.Any() == false)
            {
                return ClearAndGoBackAsync();
            }
            
            return OnEnterAsync(serverCalls, GetLocalCalls(), token);
        }

        internal virtual async Task<ITransition<MultiState>> OnEnterAsync(IEnumerable<CallInfo> server,
                                                                          IEnumerable<ICall> local,
                                                                          CancellationToken token)
        {
            // Any exception from the synchronizer, including a cancellation exception, is logged
            // and treated as a failed sync.
            bool syncFailed = false;
            try
            {
                await _synchronizer.SynchronizeAsync(local, server, token);
            }
            catch(Exception e)
            {
                LogSoftphone.Error(e, $"Synchronization failed in synchronizer");
                syncFailed = true;
            }
            
            return token.IsCancellationRequested || syncFailed
                       ? await ToNotInAsync()
                       : await MultiTransition.ToProcessingAsync();
        }

        /// <summary>
        /// Decides from the local machines alone without contacting the server: none leads to clear
        /// and line in, otherwise Processing.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> OnEnterAsync(IMonoMachinesCollection machines)
        {
            if (machines.Any() == false)
            {
                return ClearAndGoBackAsync();
            }

            return MultiTransition.ToProcessingAsync();
        }
        
        /// <inheritdoc />
        public override Task<ITransition<MultiState>> HandleAsync(StateMachineEvents.EventNames eventName, object param)
        {
            switch(eventName)
            {
                case StateMachineEvents.EventNames.CallServiceStopped:
                    return ToNotInAsync();
                case StateMachineEvents.EventNames.EventHubReconnecting:
                    // Moves to Reconnecting only if the hub is really down; otherwise the event is
                    // ignored.
                    return HandleEventHubReconnecting();
                case StateMachineEvents.EventNames.CallInWrongStateOnServer:
                    return TransitToCallAsync(eventName, param);
                case StateMachineEvents.EventNames.AllCallsRemoved:
                    return TryToLineInAsync();
            }

            // Unlike Reconnecting, which ignores unknown events, this state throws for any event
            // not listed above.
            throw new InvalidOperationException("Synchronization state does not handle events");
        }

        #region Local Calls
        internal virtual IList<ICall> GetLocalCalls()
        {
            // A call that a push made before the line was in service has no machine yet; it is left
            // to the server pass, which gives it one.
            return CallService.Calls.Where(call => CallMachines.TryGetMachine(call.Id, out _)).ToList();
        }
        #endregion //Local Calls
        #region Server Calls
        internal virtual async Task<IList<CallInfo>> GetServerCallsAsync()
        {
            try
            {
                // ToList makes a list from the result before returning it; on failure the error is
                // logged here and again by the caller's catch after the rethrow.
                return (await ApiClient.GetCallsAsync()).ToList();
            }
            catch(Exception e)
            {
                LogSoftphone.Error(e, "Get calls failed");
                throw;
            }
        }
        #endregion //Server Calls

        internal async Task<ITransition<MultiState>> ClearAndGoBackAsync()
        {
            LogSoftphone.Info("ClearAndGoBackAsync");
            // Local calls are cleared before lining in, so the line is not lined in with stale
            // calls; the hub state is logged because TryToLineIn may depend on it.
            await ClearAsync();

            LogSoftphone.Info($"{nameof(EventHub)}.{nameof(EventHub.IsHubConnected)}: {EventHub.IsHubConnected}");
            return TryToLineIn();
        }

        /// <inheritdoc />
        protected internal override Task<ITransition<MultiState>> ToNotInAsync()
        {
            // Every path to NotIn from this handler restarts the call service before the base
            // transition is built.
            CallService.Restart();
            return base.ToNotInAsync();
        }
        
        internal Task<ITransition<MultiState>> HandleEventHubReconnecting()
        {
            // A reconnecting event while the hub is still connected is ignored and synchronization
            // continues.
            if(EventHub.IsHubConnected == false)
            {
                return MultiTransition.ToReconnectingAsync();
            }

            return Task.FromResult<ITransition<MultiState>>(MultiTransition.Empty);
        }
    }
}
