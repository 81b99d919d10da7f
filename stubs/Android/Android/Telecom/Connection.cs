// Stand-in for Android.Telecom's Connection, ConnectionService and their values: the telecom service raises the connection's callbacks (state, audio route) on the main thread as the platform does when the app calls SetActive/SetRinging/SetDisconnected/SetAudioRoute/...
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace Android.Telecom
{
	public enum ConnectionState { Initializing = 0, New = 1, Ringing = 2, Dialing = 3, Active = 4, Holding = 5, Disconnected = 6, PullingCall = 7 }
	public enum CallState { Initializing = 0, New = 1, Ringing = 2, Dialing = 3, Active = 4, Holding = 5, Disconnected = 6, PullingCall = 7 }
	[Flags] public enum CallAudioRoute { Earpiece = 1, Bluetooth = 2, WiredHeadset = 4, WiredOrEarpiece = 5, Speaker = 8, Streaming = 16 }
	public enum Causes { Unknown = 0, Error = 1, Local = 2, Remote = 3, Canceled = 4, Missed = 5, Rejected = 6, Busy = 7, Restricted = 8, Other = 9 }
	public enum Presentation { Allowed = 1, Restricted = 2, Unknown = 3, Payphone = 4 }
	[Flags] public enum VideoProfileState { AudioOnly = 0, TxEnabled = 1, RxEnabled = 2, Bidirectional = 3, Paused = 4 }
	[Flags] public enum ConnectionCapability { None = 0, Hold = 1, SupportHold = 2, Mute = 64 }
	[Flags] public enum ConnectionProperties { None = 0, SelfManaged = 128 }

	public class DisconnectCause : Java.Lang.Object
	{
		public DisconnectCause(Causes code) : this(code, null) { }
		public DisconnectCause(Causes code, string reason) { Code = code; Reason = reason; }
		public Causes Code { get; }
		public string Reason { get; }
		public override string ToString() => "DisconnectCause [ Code: (" + Code + ") Reason: (" + Reason + ") ]";
	}

	public class CallAudioState : Java.Lang.Object
	{
		public CallAudioState(bool muted, CallAudioRoute route, CallAudioRoute supportedRouteMask) : this(muted, route, supportedRouteMask, null, new List<BluetoothDevice>()) { }

		public CallAudioState(bool muted, CallAudioRoute route, CallAudioRoute supportedRouteMask, BluetoothDevice activeBluetoothDevice, ICollection<BluetoothDevice> supportedBluetoothDevices)
		{
			IsMuted = muted;
			Route = route;
			SupportedRouteMask = supportedRouteMask;
			ActiveBluetoothDevice = activeBluetoothDevice;
			SupportedBluetoothDevices = supportedBluetoothDevices;
		}

		public bool IsMuted { get; }
		public CallAudioRoute Route { get; }
		public CallAudioRoute SupportedRouteMask { get; }
		public BluetoothDevice ActiveBluetoothDevice { get; }
		public ICollection<BluetoothDevice> SupportedBluetoothDevices { get; }

		public static string AudioRouteToString(CallAudioRoute route) => route switch
		{
			CallAudioRoute.Earpiece => "EARPIECE",
			CallAudioRoute.Bluetooth => "BLUETOOTH",
			CallAudioRoute.WiredHeadset => "WIRED_HEADSET",
			CallAudioRoute.Speaker => "SPEAKER",
			CallAudioRoute.Streaming => "STREAMING",
			_ => route.ToString().ToUpperInvariant()
		};

		public override string ToString() => $"[AudioState isMuted: {IsMuted}, route: {AudioRouteToString(Route)}, supportedRouteMask: {SupportedRouteMask}]";
	}

	/// <summary>One call as the telecom service sees it.</summary>
	public abstract class Connection : Java.Lang.Object
	{
		/// <summary>The route the phone's audio takes when a call starts: earpiece, with the speaker available.</summary>
		static readonly CallAudioState DefaultAudioState = new CallAudioState(false, CallAudioRoute.Earpiece, CallAudioRoute.Earpiece | CallAudioRoute.Speaker);

		internal TelecomManager Telecom;
		bool audioStateSent;

		public ConnectionState State { get; private set; } = ConnectionState.New;
		public ConnectionProperties ConnectionProperties { get; set; }
		public ConnectionCapability ConnectionCapabilities { get; set; }
		public bool AudioModeIsVoip { get; set; }
		public Android.Net.Uri Address { get; private set; }
		public Presentation AddressPresentation { get; private set; }
		public string CallerDisplayName { get; private set; }
		public VideoProfileState VideoState { get; private set; }
		public DisconnectCause DisconnectCause { get; private set; }
		public CallAudioState CallAudioState { get; private set; }
		public bool IsDestroyed { get; private set; }

		public void SetAddress(Android.Net.Uri address, Presentation presentation) { Address = address; AddressPresentation = presentation; }
		/// <summary>
		/// The presentation is dropped, unlike Android, which keeps it alongside the display name.
		/// </summary>
		public void SetCallerDisplayName(string callerDisplayName, Presentation presentation) => CallerDisplayName = callerDisplayName;
		public void SetVideoState(VideoProfileState videoState) => VideoState = videoState;
		public void SetInitializing() => ChangeState(ConnectionState.Initializing);
		public void SetActive() => ChangeState(ConnectionState.Active);
		public void SetRinging() => ChangeState(ConnectionState.Ringing);
		public void SetDialing() => ChangeState(ConnectionState.Dialing);
		public void SetOnHold() => ChangeState(ConnectionState.Holding);

		public void SetDisconnected(DisconnectCause disconnectCause)
		{
			DisconnectCause = disconnectCause ?? throw new ArgumentNullException(nameof(disconnectCause));
			ChangeState(ConnectionState.Disconnected);
		}

		/// <summary>Takes the connection out of the telecom service; it gets no more callbacks.</summary>
		public void Destroy()
		{
			IsDestroyed = true;
			Telecom?.Remove(this);
		}

		public static Connection CreateFailedConnection(DisconnectCause disconnectCause)
		{
			var failed = new FailedConnection();
			failed.SetDisconnected(disconnectCause);
			return failed;
		}

		sealed class FailedConnection : Connection { }

		/// <summary>The app asks for an audio route; the service switches and reports the new audio state.</summary>
		public void SetAudioRoute(CallAudioRoute route)
		{
			var current = CallAudioState ?? DefaultAudioState;
			if ((current.SupportedRouteMask & route) == 0) return;
			Report(new CallAudioState(current.IsMuted, route, current.SupportedRouteMask, route == CallAudioRoute.Bluetooth ? current.ActiveBluetoothDevice : null, current.SupportedBluetoothDevices));
		}

		public void RequestBluetoothAudio(BluetoothDevice bluetoothDevice)
		{
			var current = CallAudioState ?? DefaultAudioState;
			if (!current.SupportedBluetoothDevices.Contains(bluetoothDevice)) return;
			Report(new CallAudioState(current.IsMuted, CallAudioRoute.Bluetooth, current.SupportedRouteMask, bluetoothDevice, current.SupportedBluetoothDevices));
		}

		/// <summary>The phone's audio changed (a headset was plugged in, a Bluetooth device connected): the service reports it to the live connection.</summary>
		public void ReportCallAudioState(CallAudioState state) => Report(state);

		void Report(CallAudioState state)
		{
			CallAudioState = state;
			Post(() => OnCallAudioStateChanged(state));
		}

		void ChangeState(ConnectionState state)
		{
			// Leaving Disconnected for another state is allowed here, unlike Android, which
			// ignores any change out of Disconnected.
			if (IsDestroyed || State == state) return;
			State = state;
			// The callback is queued on the main looper, unlike Android, which calls
			// OnStateChanged at once inside the setter. Code that reads a field set in
			// OnStateChanged right after SetActive or a similar call sees the old value here.
			Post(() => OnStateChanged((CallState)state));
			if (!audioStateSent && (state == ConnectionState.Active || state == ConnectionState.Dialing || state == ConnectionState.Ringing))
			{
				audioStateSent = true;
				Report(CallAudioState ?? DefaultAudioState);
			}
		}

		void Post(Action callback)
		{
			// Without a started main looper, callbacks are silently dropped, unlike Android, which
			// always delivers them.
			if (Android.OS.Looper.MainLooper == null) return;
			Android.Host.AndroidHost.Post(() => { if (!IsDestroyed) callback(); });
		}

		public virtual void OnStateChanged(CallState state) { }
		public virtual void OnCallAudioStateChanged(CallAudioState state) { }
		public virtual void OnShowIncomingCallUi() { }
		public virtual void OnDisconnect() { }
		public virtual void OnAbort() { }
		public virtual void OnSilence() { }
		public virtual void OnAnswer() { }
		public virtual void OnAnswer(VideoProfileState videoState) => OnAnswer();
		public virtual void OnReject() { }
		public virtual void OnHold() { }
		public virtual void OnUnhold() { }
	}

	public class ConnectionRequest : Java.Lang.Object
	{
		public ConnectionRequest(PhoneAccountHandle accountHandle, Android.Net.Uri handle, Bundle extras) { AccountHandle = accountHandle; Address = handle; Extras = extras; }
		public PhoneAccountHandle AccountHandle { get; }
		public Android.Net.Uri Address { get; }
		public Bundle Extras { get; }
		/// <summary>
		/// Always AudioOnly, unlike Android, which returns the video state the request was made
		/// with.
		/// </summary>
		public VideoProfileState VideoState => VideoProfileState.AudioOnly;
	}

	/// <summary>The app's telecom service; the telecom service starts it by its component and asks it for connections.</summary>
	public abstract class ConnectionService : Android.App.Service
	{
		public override IBinder OnBind(Intent intent) => null;
		public virtual Connection OnCreateIncomingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) => null;
		public virtual Connection OnCreateOutgoingConnection(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) => null;
		public virtual void OnCreateIncomingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) { }
		public virtual void OnCreateOutgoingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request) { }
	}

	public class PhoneAccountHandle : Java.Lang.Object
	{
		public PhoneAccountHandle(ComponentName componentName, string id) { ComponentName = componentName; Id = id; }
		public ComponentName ComponentName { get; }
		public string Id { get; }
		public override bool Equals(object obj) => obj is PhoneAccountHandle h && h.Id == Id && h.ComponentName?.FlattenToString() == ComponentName?.FlattenToString();
		public override int GetHashCode() => (Id ?? string.Empty).GetHashCode();
	}

	public class PhoneAccount : Java.Lang.Object
	{
		public const int CapabilitySelfManaged = 2048;
		public const string ExtraAlwaysUseVoipAudioMode = "android.telecom.extra.ALWAYS_USE_VOIP_AUDIO_MODE";

		PhoneAccount() { }
		public PhoneAccountHandle AccountHandle { get; private set; }
		public string Label { get; private set; }
		public string ShortDescription { get; private set; }
		public int Capabilities { get; private set; }
		public Bundle Extras { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly PhoneAccount a = new PhoneAccount();
			public Builder(PhoneAccountHandle accountHandle, string label) { a.AccountHandle = accountHandle; a.Label = label; }
			public Builder SetCapabilities(int capabilities) { a.Capabilities = capabilities; return this; }
			public Builder SetExtras(Bundle extras) { a.Extras = extras; return this; }
			public Builder SetShortDescription(string value) { a.ShortDescription = value; return this; }
			/// <summary>
			/// Every call returns the same instance, so later builder calls change accounts already
			/// built, unlike Android, where each Build makes a new account.
			/// </summary>
			public PhoneAccount Build() => a;
		}
	}
}
