/*
 * Base container that hands out process-wide singletons for calls and server communication, and
 * keeps the logger its subclass passes in.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Utility.Server;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    public abstract class DependencyContainerBase : IDependencyContainer
    {
        public SoldeTor.Softphone.Core.Engine.ICallService CallService => SoldeTor.Softphone.Core.Engine.CallService.Instance;
        /// <summary>
        /// Explicit implementation, so ServerCommunication can only be reached through an
        /// IDependencyContainer reference and not on the class itself.
        /// </summary>
        IServerCommunicationManagement IDependencyContainer.ServerCommunication => Utility.Server.ServerCommunicationManagement.Instance;
        public ILogWithLevel LogSoftphone { get; }

        protected DependencyContainerBase(ILogWithLevel logSoftphone)
        {
            LogSoftphone = logSoftphone ?? throw new ArgumentNullException(nameof(logSoftphone));
        }
    }
}
