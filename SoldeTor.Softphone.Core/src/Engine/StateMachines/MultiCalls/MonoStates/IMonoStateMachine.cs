/*
 * A MonoState machine bound to one call by CallId, and disposable.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;

interface IMonoStateMachine : IStateMachine<MonoState>, IDisposable
{
    Guid CallId { get; }
}
