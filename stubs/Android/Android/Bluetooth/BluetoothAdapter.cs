// Stand-in for Android.Bluetooth: the phone's adapter and the headsets paired with it (the host adds and connects them).
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public enum ProfileType { Headset = 1, A2dp = 2 }
	public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

	public class BluetoothDevice : Java.Lang.Object
	{
		public BluetoothDevice(string address, string name) { Address = address; Name = name; }
		public string Address { get; }
		public string Name { get; }
		public string Alias => Name;
	}

	public class BluetoothAdapter : Java.Lang.Object
	{
		/// <summary>
		/// Never null here, while on Android the default adapter is null on a device without
		/// Bluetooth.
		/// </summary>
		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
		public bool IsEnabled { get; set; } = true;
		public List<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
		public Dictionary<ProfileType, ProfileState> ProfileStates { get; } = new Dictionary<ProfileType, ProfileState>();
		public ProfileState GetProfileConnectionState(ProfileType profile) => ProfileStates.TryGetValue(profile, out var s) ? s : ProfileState.Disconnected;
	}
}
