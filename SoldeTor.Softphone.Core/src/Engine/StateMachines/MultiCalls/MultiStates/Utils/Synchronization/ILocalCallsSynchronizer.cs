/*
 * Reconciles the device's calls against the server's call list asynchronously and returns a
 * CallInfo list; the token cancels the work.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization;

interface ILocalCallsSynchronizer
{
    Task<IList<CallInfo>> SynchronizeAsync(
        IEnumerable<ICall> local,
        IEnumerable<CallInfo> server,
        CancellationToken cancellationToken);
}
