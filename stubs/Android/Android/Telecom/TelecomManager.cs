// Stand-in for Android.Telecom's TelecomManager: the phone accounts the app registers, and incoming/outgoing calls routed to the app's ConnectionService (found by its attribute), as the platform's telecom service does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.Telecom
{
	public class TelecomManager : Java.Lang.Object
	{
		public const string ExtraIncomingCallExtras = "android.telecom.extra.INCOMING_CALL_EXTRAS";
		public const string ExtraOutgoingCallExtras = "android.telecom.extra.OUTGOING_CALL_EXTRAS";
		public const string ExtraPhoneAccountHandle = "android.telecom.extra.PHONE_ACCOUNT_HANDLE";
		public const string ExtraIncomingCallAddress = "android.telecom.extra.INCOMING_CALL_ADDRESS";

		readonly Dictionary<string, PhoneAccount> accounts = new Dictionary<string, PhoneAccount>();
		readonly List<Connection> connections = new List<Connection>();

		/// <summary>The phone accounts registered now.</summary>
		public IReadOnlyList<PhoneAccount> PhoneAccounts { get { lock (accounts) return accounts.Values.ToList(); } }

		/// <summary>The connections the app's ConnectionService created that are not destroyed yet.</summary>
		public IReadOnlyList<Connection> Connections { get { lock (connections) return connections.ToList(); } }

		public void RegisterPhoneAccount(PhoneAccount account)
		{
			if (account?.AccountHandle == null) throw new ArgumentNullException(nameof(account));
			lock (accounts) accounts[Key(account.AccountHandle)] = account;
			AndroidHost.Record("phone-account", "registered " + account.Label);
		}

		public void UnregisterPhoneAccount(PhoneAccountHandle accountHandle)
		{
			lock (accounts) accounts.Remove(Key(accountHandle));
			AndroidHost.Record("phone-account", "unregistered " + accountHandle?.Id);
		}

		public PhoneAccount GetPhoneAccount(PhoneAccountHandle handle) { lock (accounts) return accounts.TryGetValue(Key(handle), out var a) ? a : null; }

		/// <summary>An incoming call: the account's ConnectionService is asked for a connection, which then shows its incoming-call UI.</summary>
		public void AddNewIncomingCall(PhoneAccountHandle phoneAccount, Bundle extras)
		{
			var account = GetPhoneAccount(phoneAccount) ?? throw new Java.Lang.SecurityException("This PhoneAccountHandle is not registered for this user!");
			var request = new ConnectionRequest(phoneAccount, extras?.GetParcelable(ExtraIncomingCallAddress) as Android.Net.Uri, extras);
			CreateConnection(account, request, true);
		}

		/// <summary>An outgoing call: the account named in the extras (it must be registered) is asked for a connection.</summary>
		public void PlaceCall(Android.Net.Uri address, Bundle extras)
		{
			var handle = extras?.GetParcelable(ExtraPhoneAccountHandle) as PhoneAccountHandle;
			// A missing or unregistered handle always throws here. On the platform, only a
			// self-managed call has to name its account in the extras, and other calls can fall
			// back to the default outgoing account.
			var account = GetPhoneAccount(handle) ?? throw new Java.Lang.SecurityException("Self-managed calls need a registered PhoneAccountHandle.");
			var request = new ConnectionRequest(handle, address, extras?.GetBundle(ExtraOutgoingCallExtras) ?? extras);
			CreateConnection(account, request, false);
		}

		void CreateConnection(PhoneAccount account, ConnectionRequest request, bool incoming)
		{
			var component = account.AccountHandle.ComponentName;
			AndroidHost.Record("telecom", (incoming ? "incoming call via " : "outgoing call via ") + component.ClassName);
			AndroidHost.StartService(AndroidHost.Application, new Intent().SetComponent(component), false);
			AndroidHost.Post(() =>
			{
				var service = AndroidHost.RunningServices.OfType<ConnectionService>().FirstOrDefault(s => s.GetType().FullName == component.ClassName)
					?? throw new Java.Lang.IllegalStateException("No ConnectionService " + component.ClassName);
				var connection = incoming ? service.OnCreateIncomingConnection(account.AccountHandle, request) : service.OnCreateOutgoingConnection(account.AccountHandle, request);
				if (connection == null || connection.State == ConnectionState.Disconnected)
				{
					if (incoming) service.OnCreateIncomingConnectionFailed(account.AccountHandle, request);
					else service.OnCreateOutgoingConnectionFailed(account.AccountHandle, request);
					return;
				}
				connection.Telecom = this;
				lock (connections) connections.Add(connection);
				// Only a connection that is still Ringing when it is returned gets
				// OnShowIncomingCallUi; any other state gets no call here.
				if (incoming && connection.State == ConnectionState.Ringing) connection.OnShowIncomingCallUi();
			});
		}

		internal void Remove(Connection connection) { lock (connections) connections.Remove(connection); }

		static string Key(PhoneAccountHandle h) => h == null ? string.Empty : h.ComponentName?.FlattenToString() + "|" + h.Id;
	}
}
