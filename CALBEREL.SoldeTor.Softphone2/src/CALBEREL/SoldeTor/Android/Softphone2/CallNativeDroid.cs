/*
 * Android version of the native call, which fits the SDP to the device's network interfaces and
 * builds the Android remote media object. ConfigureSdp reads the interfaces through
 * AndroidNetworkHelper and gives the server's SDP configurator the used IP versions and a list of
 * addresses to drop. CreateRemoteMedia builds the media on the main thread and falls back to the
 * current thread if that throws.
 */
using CALBEREL.SoldeTor.NativeDependencyInjection;
using CALBEREL.SoldeTor.Softphone2;
using CALBEREL.SoldeTor.Logging;
using FM.IceLink;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Utility.Server.Models;
using AecContext = CALBEREL.SoldeTor.Softphone2.AecContext;
using RemoteMedia = CALBEREL.SoldeTor.Softphone2.RemoteMedia;

namespace CALBEREL.SoldeTor.Android.Softphone2 {
    public class CallNativeDroid : CallNative {
        public CallNativeDroid(CallService service, INativeDependencyContainer container,
            Guid id, bool incoming, string number, string partner, CallCapability capabilities)
            : base(service, container, id, incoming, number, partner, capabilities) { }

        protected override SessionDescription ConfigureSdp(SessionDescription sdp) {
            var helper = new AndroidNetworkHelper(LogSoftphone.Instance);
            var interfaces = helper.GetNetworkInterfaces().ToList();
            helper.LogNetworkInterfaces(interfaces);
            var filterOutIps = new System.Collections.Generic.List<string>();
            var wifiIps = helper.GetWifiIpAddresses(interfaces, this.Service.UsedIpVersions);
            // Addresses are collected for filtering only when a Wi-Fi address exists for the used
            // IP versions; with none, an empty list is passed on.
            if (wifiIps?.Any() == true) {
                filterOutIps = helper.GetIpsToBeFilteredOut(interfaces).ToList();
            }
            NativeDependencies.CreateSdpConfigurator(DependencyResolver.ServerCommunication.Server)
                .Configure(sdp, this.Service.UsedIpVersions, filterOutIps);

            // The same sdp instance is returned after the configurator has worked on it.
            return sdp;
        }

        protected override async Task<RemoteMedia> CreateRemoteMedia(AecContext aecContext = null) {
            RemoteMedia remoteMedia = null;

            try {
                remoteMedia = await MainThread.InvokeOnMainThreadAsync(() => {
                    // The connection is passed as a lambda, so _connection is read each time the
                    // media calls it, not once at construction.
                    return remoteMedia = new RemoteMediaDroid(disableAudio: false, true, earlyMediaEnabled: this.ShouldDetectSound, aecContext: aecContext,
                        () => this._connection);
                }).ConfigureAwait(false);
            } catch (Exception ex) {
                LogSoftphone.Instance.Error(ex, $"CallId:{Id} Failed to create Remote media.");
                // Fallback: the same constructor runs on the current thread, so a failure on the
                // main thread still returns a media object.
                remoteMedia = new RemoteMediaDroid(disableAudio: false, true, earlyMediaEnabled: this.ShouldDetectSound, aecContext: aecContext,
                    () => this._connection);
            }

            return remoteMedia;
        }
    }
}
