/*
 * A state handler that also reports which state preceded the error.
 */
using System;
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;

interface IErrorHandler<TState> : IStateHandler<TState> where TState : Enum
{
    TState PreviousState { get; }
}
