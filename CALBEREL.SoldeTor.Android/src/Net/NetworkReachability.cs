/*
 * Tracks whether the device has network connectivity and raises Changed only when that state
 * actually flips. StartMonitoring reads the current state and then registers a callback for
 * networks that have the Internet capability. The callback's bool reaches OnChanged, which
 * compares it against the cached connected value. StopMonitoring unregisters and disposes the
 * callback, and both StartMonitoring and the finalizer call it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using CALBEREL.SoldeTor.Net;
using Java.Lang;

namespace CALBEREL.SoldeTor.Android.Net
{
  public class NetworkReachability : CALBEREL.SoldeTor.Net.NetworkReachability
  {
    #region Private Fields

    /// <summary>
    /// Null until the first check or change. While null, the next OnChanged always fires.
    /// </summary>
    private bool? connected = null;
    private NetworkReachabilityCallback networkReachabilityCallback = null;

    #endregion

    #region Public Events

    /// <summary>
    /// Fired, when the status changed
    /// </summary>
    public override event NetworkReachabilityEventHandler Changed;

    #endregion

    #region Private Methods

    /// <summary>
    /// Handles a change of the connectivity
    /// </summary>
    /// <param name="connected">true - if connected</param>
    private void OnChanged(bool connected)
    {
      // Duplicate reports are swallowed. For example, if StartMonitoring cached true and the
      // callback then reports true, no event is raised. Only a later false gets through.
      if (this.connected.HasValue && this.connected.Equals(connected))
        return;
      this.connected = connected;

      NetworkReachabilityEventHandler handler = Changed;
      if (handler != null)
      {
        var args = new NetworkReachabilityEventArgs(connected);
        // Each subscriber is invoked one by one from a snapshot of the invocation list that was
        // taken before the loop.
        foreach (NetworkReachabilityEventHandler h in handler.GetInvocationList())
          h(this, args);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkReachability() : base()
    {
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~NetworkReachability()
    {
      StopMonitoring();
    }

    /// <summary>
    /// Start monitoring the network reachability
    /// </summary>
    public override void StartMonitoring()
    {
      try
      {
        // Clearing any earlier registration first means repeated calls never leave two callbacks
        // registered.
        StopMonitoring();


        if ((Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService) as ConnectivityManager) is ConnectivityManager connectivityManager)
        {
          // The initial state is cached without raising Changed, so subscribers only hear about
          // later transitions.
          connected = IsConnected(connectivityManager);
          networkReachabilityCallback = new NetworkReachabilityCallback();
          networkReachabilityCallback.ConnectivityChanged += networkReachabilityCallback_ConnectivityChanged;
          connectivityManager.RegisterNetworkCallback(
              new NetworkRequest.Builder().AddCapability(NetCapability.Internet).Build(),
              networkReachabilityCallback);
        }
      }
      catch { }
    }

    /// <summary>
    /// Determine whether we are connected
    /// </summary>
    /// <param name="connectivityManager">the connection manager</param>
    /// <returns>true - if connected</returns>
    private bool IsConnected(ConnectivityManager connectivityManager)
    {
      // Below API 29 the older ActiveNetworkInfo is used. A null network info counts as
      // disconnected.
      if ((int)Build.VERSION.SdkInt < 29)
        return (connectivityManager.ActiveNetworkInfo?.IsConnected ?? false);

      Network activeNetwork = connectivityManager.ActiveNetwork;
      if (activeNetwork == null)
        return (false);

      NetworkCapabilities capabilities = connectivityManager.GetNetworkCapabilities(activeNetwork);
      if (capabilities == null)
        return (false);

      // The network counts as connected only if it has a cellular, Wi-Fi, Bluetooth or Ethernet
      // transport. An active network with any other transport yields false.
      if (capabilities.HasTransport(TransportType.Cellular))
        return (true);
      if (capabilities.HasTransport(TransportType.Wifi))
        return (true);
      if (capabilities.HasTransport(TransportType.Bluetooth))
        return (true);
      if (capabilities.HasTransport(TransportType.Ethernet))
        return (true);

      return (false);
    }

    /// <summary>
    /// Stop monitoring the network reachability
    /// </summary>
    private void StopMonitoring()
    {
      if (networkReachabilityCallback == null)
        return;


      // Each teardown step has its own try block, so a failure in one still lets the later steps
      // run and the field is still cleared.
      try
      {
        networkReachabilityCallback.ConnectivityChanged -= networkReachabilityCallback_ConnectivityChanged;
      }
      catch { }

      try
      {
        if ((Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService) as ConnectivityManager) is ConnectivityManager connectivityManager)
          connectivityManager.UnregisterNetworkCallback(networkReachabilityCallback);
      }
      catch { }

      try
      {
        networkReachabilityCallback?.Dispose();
      }
      catch { }
      networkReachabilityCallback = null;
    }

    /// <summary>
    /// Forwards the callback's connected flag into the deduplicating OnChanged.
    /// </summary>
    private void networkReachabilityCallback_ConnectivityChanged(object sender, bool e)
    {
      OnChanged(e);
    }

    #endregion
  }
}
