/*
 * Abstract base for platform network managers that keeps the logger for subclasses and exposes a
 * settable static Instance, which this base never assigns.
 */
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Core.Environment
{
    public abstract class NetworkManager : INetworkManager
    {
        public static INetworkManager Instance { get; set; }

        protected ILogWithLevel Log;

        public abstract void TryToChangeToOtherNetwork();
        public abstract void ResetNetworkToDefault();
        public abstract bool IsWifiNetworkActive();

        protected NetworkManager(ILogWithLevel log)
        {
            Log = log;
        }
    }

    public interface INetworkManager
    {
        void TryToChangeToOtherNetwork();
        void ResetNetworkToDefault();
        bool IsWifiNetworkActive();
    }
}
