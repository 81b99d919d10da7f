/*
 * Mirrors the call service's calls into Android Telecom through a self-managed phone account.
 * Setting Enabled to true registers the account, subscribes to call collection changes, and
 * replays the existing calls. Setting it to false unsubscribes, destroys all connections held by
 * TelecomConnectionService, and unregisters. Each inbound or outbound call goes to Telecom with
 * its id in the extras. TelecomConnectionService reads that id back to find the matching call.
 * Deleted calls are removed from that service by id.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telecom;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public class TelecomSynchronizer
    {
        private const string ACCOUNT_ID = "SOFTPHONE_CALL_PROVIDER_ACCOUNT_ID";
        private const string ACCOUNT_LABEL = "GarveNix Connect Softphone";
        private bool _enabled;

        public static TelecomSynchronizer Instance { get; set; }
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Setting the same value again does nothing, so the handler is never subscribed
                // twice and the account is not registered again.
                if (value == _enabled)
                {
                    return;
                }

                _enabled = value;
                if (_enabled)
                {
                    OnEnabled();
                }
                else
                {
                    OnDisabled();
                }
            }
        }
        private ICallService CallService { get; }
        private TelecomManager TelecomManager { get; }
        private ILogWithLevel Log { get; }

        /// <summary>
        /// Built once when the type is first used, from the package name and the Java class name of
        /// TelecomConnectionService. The same handle is used for registering, unregistering and
        /// every call request.
        /// </summary>
        public static PhoneAccountHandle ACCOUNT_HANDLE { get; } = CreatePhoneAccountHandle(ACCOUNT_ID);
        private static PhoneAccountHandle CreatePhoneAccountHandle(string id)
        {
            return new PhoneAccountHandle(new ComponentName(Application.Context.PackageName, Java.Lang.Class.FromType(typeof(TelecomConnectionService)).Name), id);
        }

        public TelecomSynchronizer(ICallService callService, ILogWithLevel log)
        {
            CallService = callService ?? throw new ArgumentNullException(nameof(callService));
            Log = log ?? throw new ArgumentNullException(nameof(log));

            TelecomManager = GetTelecomManager(global::Android.App.Application.Context);
        }

        private void OnEnabled()
        {
            try
            {
                // Registration happens first, so the replayed calls below name an account already
                // known to Telecom.
                RegisterConnectionService();

                CallService.CallCollectionChanged += OnCallCollectionChanged;

                foreach (var call in CallService.Calls)
                {
                    if (call.IsInbound)
                    {
                        AddInboundCall(call);
                    }
                    else
                    {
                        AddOutboundCall(call);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void OnDisabled()
        {
            try
            {
                CallService.CallCollectionChanged -= OnCallCollectionChanged;
                // Connections are destroyed before the account is unregistered.
                TelecomConnectionService.Clear();
                UnregisterConnectionService();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void OnCallCollectionChanged(object sender, IEnumerable<(ICall call, CallChangeActionType action)>? changes)
        {
            // A disabled synchronizer or a null change set drops every connection instead of
            // processing changes.
            if (!Enabled || changes == null)
            {
                TelecomConnectionService.Clear();
                return;
            }

            foreach (var (call, action) in changes)
            {
                switch (action)
                {
                    case CallChangeActionType.Add:
                        if (call.IsInbound)
                        {
                            AddInboundCall(call);
                        }
                        else
                        {
                            AddOutboundCall(call);
                        }
                        break;
                    // Actions other than Add and Delete are ignored.
                    case CallChangeActionType.Delete:
                        TelecomConnectionService.RemoveCall(call.Id);
                        break;
                }
            }
        }

        private void AddInboundCall(ICall call)
        {
            try
            {
                Log.Info($"Adding inbound call '{call.Id}' (State={call.State})");

                var extras = new Bundle();
                extras.PutString(TelecomConnectionService.ExtraCallId, call.Id.ToString());

                // The inner try means a missing partner or number only loses the caller address,
                // and the call is still reported to Telecom.
                try
                {
                    var address = global::Android.Net.Uri.FromParts("tel", call.Partner.Number, null);
                    extras.PutParcelable(TelecomManager.ExtraIncomingCallAddress, address);
                }
                catch (Exception ex)
                {
                    Log.Warn($"Failed to add caller number ({call.Partner?.Number}) to extras bundle: {ex.Message}");
                }


                // Telecom answers by calling OnCreateIncomingConnection with these extras, where
                // the call id is parsed again.
                TelecomManager.AddNewIncomingCall(ACCOUNT_HANDLE, extras);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void AddOutboundCall(ICall call)
        {
            try
            {
                Log.Info($"Adding outbound call '{call.Id}' (State={call.State})");

                // Unlike the inbound path, a missing partner or number here aborts the whole
                // request, which the outer catch logs.
                var address = global::Android.Net.Uri.FromParts("tel", call.Partner.Number, null);

                var extras = new Bundle();
                extras.PutParcelable(TelecomManager.ExtraPhoneAccountHandle, ACCOUNT_HANDLE);
                extras.PutString(TelecomConnectionService.ExtraCallId, call.Id.ToString());

                // Telecom passes the outgoing-call extras bundle to the connection request, which
                // is where OnCreateOutgoingConnection looks for the call id.
                var outgoingCallExtras = new Bundle();
                outgoingCallExtras.PutString(TelecomConnectionService.ExtraCallId, call.Id.ToString());
                extras.PutBundle(TelecomManager.ExtraOutgoingCallExtras, outgoingCallExtras);

                TelecomManager.PlaceCall(address, extras);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private static TelecomManager GetTelecomManager(Context context)
        {
            var telecomManager = (TelecomManager)context.GetSystemService(Context.TelecomService);
            return telecomManager;
        }

        private void RegisterConnectionService()
        {
            Log.Info("Registering PhoneAccount");
            var extras = new global::Android.OS.Bundle();
			// Requests VoIP audio mode for every call on this account.
			extras.PutBoolean(PhoneAccount.ExtraAlwaysUseVoipAudioMode, true);

			var account = new PhoneAccount
				.Builder(ACCOUNT_HANDLE, ACCOUNT_LABEL)
				.SetCapabilities(PhoneAccount.CapabilitySelfManaged)
				.SetExtras(extras)
				.SetShortDescription(ACCOUNT_LABEL)
				.Build();

			TelecomManager.RegisterPhoneAccount(account);
		}

		/// <summary>
		/// Public so it can be called outside OnDisabled. It uses the same static handle.
		/// </summary>
		public void UnregisterConnectionService()
		{
            Log.Info("Unregistering PhoneAccount");
            TelecomManager.UnregisterPhoneAccount(ACCOUNT_HANDLE);
		}
    }
}
