using System;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace SoldeTor.Softphone.Core.Engine.StateMachines
{
    /// <summary>
    /// exception which is thrown if a state receives an event with a parameter which is not understood by the state
    /// </summary>
    /// <typeparam name="TState">state enum type</typeparam>
    public class InvalidEventParameterException<TState> : Exception where TState : Enum
    {
        /// <summary>
        /// initializes a new instance of the InvalidEventParameterException class
        /// </summary>
        /// <param name="eventName">name of the event which was received</param>
        /// <param name="param">event parameter</param>
        /// <param name="state">current state</param>
        /// <param name="expected">expected type</param>
        public InvalidEventParameterException(
            StateMachineEvents.EventNames eventName,
            object param,
            TState state,
            Type expected)
            : base(ComposeMessageText(eventName, param, state, expected)) { }

        /// <summary>
        /// composes the message of the exception
        /// </summary>
        /// <param name="eventName">name of the event which was received</param>
        /// <param name="param">event parameter</param>
        /// <param name="state">current state</param>
        /// <param name="expected">expected type</param>
        /// <returns>message for the exception</returns>
        private static string ComposeMessageText(StateMachineEvents.EventNames eventName, object param, TState state, Type expected) =>
            $"Received event '{eventName}' in state '{state}' with parameter of type '{param?.GetType().ToString() ?? "<null>"}' (expected: '{expected}')";
    }
}
