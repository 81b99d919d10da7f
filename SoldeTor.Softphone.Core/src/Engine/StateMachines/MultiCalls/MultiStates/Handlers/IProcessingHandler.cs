/*
 * A MultiState handler that additionally raises CallServiceStateChanged.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers;

interface IProcessingHandler : IStateHandler<MultiState>
{
    event EventHandler CallServiceStateChanged;
}
