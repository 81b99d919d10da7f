/*
 * The target state and parameter a handler returns, plus an IsEmpty flag.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;

interface ITransition<out TState> where TState : Enum
{
    TState To { get; }
   
    object Parameter { get; }

    bool IsEmpty { get; }
}
