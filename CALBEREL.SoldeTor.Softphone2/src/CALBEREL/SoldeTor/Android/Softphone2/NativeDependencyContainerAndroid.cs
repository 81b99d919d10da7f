/*
 * Android dependency container whose only override supplies an AndroidNetworkHelper that logs
 * through the core container's softphone logger; the customServer argument is not used.
 */
namespace CALBEREL.SoldeTor.Android.Softphone2;

using CALBEREL.SoldeTor.NativeDependencyInjection;
using global::SoldeTor.Utility.Server.Models;
using global::SoldeTor.Softphone.Core.DependencyInjection;
using global::SoldeTor.Softphone.Shared.Softphone2;

public class NativeDependencyContainerAndroid : NativeDependencyContainer
{
    public NativeDependencyContainerAndroid(IDependencyContainer coreContainer)
        : base(coreContainer)
    {
    }

    public override INetworkHelper CreateNetworkHelper(NamedServer customServer = default)
    {
        return new AndroidNetworkHelper(this.CoreContainer.LogSoftphone);
    }
}
