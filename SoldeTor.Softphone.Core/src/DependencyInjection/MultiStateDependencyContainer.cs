/*
 * Container for multi-call state handlers. It forwards server communication and the call service
 * to its parent, but replaces the logger with a MultiStatesLogger that wraps the parent's logger.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    internal class MultiStateDependencyContainer : IDependencyContainer
    {
        private readonly IDependencyContainer _parent;

        public MultiStateDependencyContainer(IDependencyContainer parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            // The wrapper is built once, from the logger the parent returns at this moment. The
            // other two services are looked up on the parent each time they are read.
            LogSoftphone = new MultiStatesLogger(_parent.LogSoftphone);
        }

        public IServerCommunicationManagement ServerCommunication => _parent.ServerCommunication;
        public ICallService CallService => _parent.CallService;
        public ILogWithLevel LogSoftphone { get; }
    }
}
