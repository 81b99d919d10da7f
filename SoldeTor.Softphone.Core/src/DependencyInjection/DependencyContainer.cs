/*
 * Container whose logger is the shared LogSoftphone instance; the services come from
 * DependencyContainerBase.
 */
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    public class DependencyContainer : DependencyContainerBase
    {
        public DependencyContainer()
            : base(Logging.LogSoftphone.Instance)
        {
        }
    }
}
