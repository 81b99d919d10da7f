/*
 * Contract for the three services that state handlers need: server communication, the call service
 * and a logger. Wrapping containers either forward these or replace them.
 */
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    public interface IDependencyContainer
    {
        IServerCommunicationManagement ServerCommunication { get; }
        ICallService CallService { get; }
        ILogWithLevel LogSoftphone { get; }
    }
}
