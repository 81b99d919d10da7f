/*
 * Builds softphone collaborators around a shared core container, and each created object takes the
 * core container's softphone log. The network helper comes from the subclass's
 * CreateNetworkHelper. CreateCALBERELConnectionFactory passes the same server choice to that
 * helper and to the factory, while CreateSdpConfigurator picks the configurator class by server.
 */
using System;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core.DependencyInjection;
using SoldeTor.Softphone.Shared.Softphone2;
using SoldeTor.Softphone.Shared.Softphone2.CustomSolutions;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.NativeDependencyInjection
{
    public abstract class NativeDependencyContainer : INativeDependencyContainer
    {
        private IDependencyContainer _coreContainer;
        public abstract INetworkHelper CreateNetworkHelper(NamedServer customServer = NamedServer.None);
        public IDependencyContainer CoreContainer => _coreContainer;
        public NativeDependencyContainer(IDependencyContainer coreContainer)
        {
            _coreContainer = coreContainer;
        }
   
        public ISdpConfigurator CreateSdpConfigurator(NamedServer customServer = NamedServer.None)
        {
            // Only the Jade server gets the diversion-candidate configurator; None and every other
            // value fall through to the plain SdpConfigurator.
            if (customServer == NamedServer.Jade)
            {
                return new SdpConfiguratorWithDiversionCandidate(_coreContainer.LogSoftphone);;
            }

            return new SdpConfigurator(_coreContainer.LogSoftphone);
        }
        
        public IC4BConnectionFactory CreateCALBERELConnectionFactory(Guid callId, NamedServer customServer = NamedServer.None) =>
            new CALBERELConnectionFactory(callId, customServer, CreateNetworkHelper(customServer), _coreContainer.LogSoftphone);
    }
}
