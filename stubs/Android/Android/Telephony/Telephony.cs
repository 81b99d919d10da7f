// Stand-in for Android.Telephony: the phone's GSM call state, which the host changes (a call rings from a number, is answered, ends); the registered listeners and callbacks hear it, and the PHONE_STATE broadcast goes out.
using System;
using System.Collections.Generic;

namespace Android.Telephony
{
	[Flags]
	public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }

	[Flags]
	public enum PhoneStateListenerFlags { None = 0, CallState = 32 }

	public class PhoneStateListener : Java.Lang.Object
	{
		public virtual void OnCallStateChanged(CallState state, string phoneNumber) { }
	}

	public abstract class TelephonyCallback : Java.Lang.Object
	{
		public interface ICallStateListener
		{
			void OnCallStateChanged(int state);
		}
	}

	public class TelephonyManager : Java.Lang.Object
	{
		public const string ExtraStateIdle = "IDLE";
		public const string ExtraStateOffhook = "OFFHOOK";
		public const string ExtraStateRinging = "RINGING";
		readonly List<PhoneStateListener> listeners = new List<PhoneStateListener>();
		readonly List<(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback)> callbacks = new List<(Java.Util.Concurrent.IExecutor, TelephonyCallback)>();
		public CallState CallState { get; private set; }
		/// <summary>
		/// A fixed name in this stub, unlike Android, where it reports the name of the operator the
		/// phone is registered with.
		/// </summary>
		public string NetworkOperatorName => "Stand-in";
		/// <summary>
		/// Always null in this stub; Android gives the SIM's line number when it is known and
		/// permission allows.
		/// </summary>
		public string Line1Number => null;

		public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
		{
			lock (listeners) { listeners.Remove(listener); if (events != PhoneStateListenerFlags.None) listeners.Add(listener); }
		}

		public void RegisterTelephonyCallback(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback) { lock (callbacks) callbacks.Add((executor, callback)); }
		public void UnregisterTelephonyCallback(TelephonyCallback callback) { lock (callbacks) callbacks.RemoveAll(c => c.callback == callback); }

		/// <summary>The host changes the GSM call state (a call rings from a number, is answered, ends).</summary>
		public void SetCallState(CallState state, string number)
		{
			CallState = state;
			Android.Host.AndroidHost.Record("gsm", $"{state} {number}");
			var broadcast = new Android.Content.Intent("android.intent.action.PHONE_STATE");
			broadcast.PutExtra("state", state == CallState.Ringing ? ExtraStateRinging : state == CallState.Offhook ? ExtraStateOffhook : ExtraStateIdle);
			broadcast.PutExtra("incoming_number", number);
			Android.Host.AndroidHost.SendBroadcast(Android.Host.AndroidHost.Application, broadcast, false);
			List<PhoneStateListener> l; lock (listeners) l = new List<PhoneStateListener>(listeners);
			foreach (var listener in l) Android.Host.AndroidHost.Post(() => listener.OnCallStateChanged(state, number));
			List<(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback)> c; lock (callbacks) c = new List<(Java.Util.Concurrent.IExecutor, TelephonyCallback)>(callbacks);
			foreach (var (executor, callback) in c)
				if (callback is TelephonyCallback.ICallStateListener csl) executor.Execute(new Java.Lang.Runnable(() => csl.OnCallStateChanged((int)state)));
		}
	}
}
