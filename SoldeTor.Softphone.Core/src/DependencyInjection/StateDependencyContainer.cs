/*
 * Default container for state machines. It can only be obtained through Create, because the
 * constructor is private, and it inherits the shared logger and singletons.
 */
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.DependencyInjection
{
    internal class StateDependencyContainer : DependencyContainer, IStateDependencyContainer
    {
        private StateDependencyContainer()
        {
        }

        public static IStateDependencyContainer Create()
        {
            return new StateDependencyContainer();
        }
    }
}
