/*
 * A native container that exposes the core container and creates an SDP configurator, a network
 * helper and a per-call connection factory. Each factory method takes an optional NamedServer that
 * defaults to None.
 */
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Shared.Softphone2;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.NativeDependencyInjection
{
    public interface INativeDependencyContainer
    {
        IDependencyContainer CoreContainer { get; }

        ISdpConfigurator CreateSdpConfigurator(NamedServer customServer = NamedServer.None);
        INetworkHelper CreateNetworkHelper(NamedServer customServer = NamedServer.None);
        IC4BConnectionFactory CreateCALBERELConnectionFactory(System.Guid callId, NamedServer customServer = NamedServer.None);
    }
}
