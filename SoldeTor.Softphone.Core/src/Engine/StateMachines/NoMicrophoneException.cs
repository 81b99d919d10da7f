/*
 * Exception type with only a parameterless constructor, carrying no custom message or data.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.StateMachines
{
    public class NoMicrophoneException : Exception
    {
        public NoMicrophoneException() { }
    }
}
