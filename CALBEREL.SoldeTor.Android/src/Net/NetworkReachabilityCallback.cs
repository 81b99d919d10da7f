/*
 * Two adapters turn Android connectivity signals into .NET events. The network callback raises
 * true when a network becomes available and false on OnUnavailable. The broadcast receiver wraps
 * each received intent in EventArgsConnectivityChanged. Neither class registers itself with the
 * system.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;

namespace CALBEREL.SoldeTor.Android.Net
{
    public class NetworkReachabilityCallback : ConnectivityManager.NetworkCallback
    {
        //------------------------------------------------------

        public event EventHandler<bool> ConnectivityChanged;

        public override void OnAvailable(Network network)
        {
            ConnectivityChanged?.Invoke(this, true);
        }

        public override void OnUnavailable()
        {
            ConnectivityChanged?.Invoke(this, false);
        }
    }

    public class BroadcastReceiverConnectivity : BroadcastReceiver
    {
        //------------------------------------------------------

        public event EventHandlerConnectivityChanged ConnectivityChanged = null;

        //------------------------------------------------------

        public override void OnReceive(Context context, Intent intent)
        {
            // raise event
            EventHandlerConnectivityChanged eventHandler;
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a call on null.
            if ((eventHandler = ConnectivityChanged) != null)
                eventHandler(this, new EventArgsConnectivityChanged(intent));
        }
    }

}
