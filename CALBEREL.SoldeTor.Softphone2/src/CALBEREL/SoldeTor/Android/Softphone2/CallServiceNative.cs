using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.NativeDependencyInjection;
using SoldeTor.Environment.Core.Environment;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// The call service of the native (IceLink) softphone, between the engine and the platform: it
    /// keeps the local media and the echo-cancellation context the calls' connections share, and
    /// builds and reconnects each call's connection with them.
    /// </summary>
    public abstract class CallServiceNative : CallService
    {
        private LocalMedia _localMedia;

        protected CallServiceNative(CallCollection calls, INativeDependencyContainer nativeDependencies)
            : base(calls, nativeDependencies?.CoreContainer)
        {
            NativeDependencies = nativeDependencies;
        }

        protected INativeDependencyContainer NativeDependencies { get; }

        /// <summary>
        /// Null unless the platform uses the library's echo canceller.
        /// </summary>
        protected AecContext AecContext { get; set; }

        protected abstract LocalMedia CreateLocalMedia();

        public override async Task CreateLocalMediaAsync()
        {
            if (_localMedia == null)
            {
                _localMedia = CreateLocalMedia();
            }

            await base.CreateLocalMediaAsync();
        }

        public override async Task OnStopLocalMediaAsync()
        {
            await DestroyLocalMediaAsync();
            await base.OnStopLocalMediaAsync();
        }

        protected virtual Task DestroyLocalMediaAsync()
        {
            var localMedia = _localMedia;
            _localMedia = null;
            localMedia?.Destroy();
            return Task.CompletedTask;
        }

        public override async Task CreateCallConnectionAsync(ICall activeCall, IEnumerable<StunTurnServerDto> stunTurnServers)
        {
            if (activeCall is not CallNative call)
            {
                return;
            }

            if (_localMedia == null)
            {
                await CreateLocalMediaAsync();
            }

            await call.CreateConnectionAsync(_localMedia, AecContext, stunTurnServers, FM.IceLink.TrickleIcePolicy.FullTrickle, NetworkManager.Instance?.IsWifiNetworkActive() ?? true);
        }

        public override Task ReconnectCallAsync(Guid callId, List<StunTurnServerDto> stunTurnServers, CancellationToken cancellationToken)
        {
            return FindCall(callId) is CallNative call
                ? call.ReconnectAsync(_localMedia, AecContext, stunTurnServers, cancellationToken)
                : base.ReconnectCallAsync(callId, stunTurnServers, cancellationToken);
        }

        /// <summary>
        /// Logs the local media the calls are going to share.
        /// </summary>
        protected void AttachConnectionDebugEvents(LocalMedia localMedia)
        {
            Log.Info2($"Local media created (echo canceller: {(localMedia?.AecContext != null ? "IceLink" : "platform")})");
        }
    }
}
