/*
 * Pairs a call's local MonoState with a server CallState: one test for a match, one for removal.
 */
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Utils.Synchronization;

interface IStatesMatcher
{
    bool IsMatch(MonoState a, CallState b);
    bool IsMatchToRemoving(MonoState a, CallState b);
}
