/*
 * Works from the server's call list alone, with no local calls passed in, and is cancellable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization;

interface IServerCallsSynchronizer
{
    Task SynchronizeAsync(IList<CallInfo> server, CancellationToken cancellationToken);
}
