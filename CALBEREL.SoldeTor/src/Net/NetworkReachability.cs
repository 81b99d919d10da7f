/*
 * Declares the shared network reachability contract. A platform-specific subclass starts
 * monitoring and raises Changed with a NetworkReachabilityEventArgs whose Connected flag tells
 * listeners whether the network is up. The chosen implementation is published through the static
 * Instance property.
 */
using System;

using Newtonsoft.Json;

using Xamarin.Forms;

using CALBEREL.SoldeTor.Settings;

using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Net
{
    #region Class

    /// <summary>
    /// Network reachability base class implementation.
    /// </summary>
    public abstract class NetworkReachability : INetworkReachability
    {
        #region Public events

        public abstract event NetworkReachabilityEventHandler Changed;

        #endregion

        #region Public methods

        /// <summary>
        /// Initilaizes class and starts monitoring.
        /// </summary>
        public abstract void StartMonitoring();

        #endregion

        #region Public static members

        /// <summary>
        /// Gets singleton reference.
        /// </summary>
        public static INetworkReachability Instance
        {
            // Instance has a public setter and no default, so it stays null until some code
            // assigns an implementation.
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes all required members.
        /// </summary>
        protected NetworkReachability() { }

        #endregion
    }

    /// <summary>
    /// Network reachability event arguments.
    /// </summary>
    public class NetworkReachabilityEventArgs : EventArgs
    {
        #region Public properties

        /// <summary>
        /// Gets weather the network is connected.
        /// </summary>
        public bool Connected
        {
            // Connected is fixed at construction; the private setter keeps handlers from changing
            // it.
            get;
            private set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes one time required variables.
        /// </summary>
        /// <param name="connected">Weather the network is connected.</param>
        public NetworkReachabilityEventArgs(bool connected)
        {
            Connected = connected;
        }

        #endregion
    }

    #endregion
}
