/*
 * Reconciles the device's calls with the server's list; unlike the local synchronizer, it returns
 * no result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization;

interface IMultiCallsSynchronizer
{
    Task SynchronizeAsync(
        IEnumerable<ICall> local, 
        IEnumerable<CallInfo> server, 
        CancellationToken token);
}
