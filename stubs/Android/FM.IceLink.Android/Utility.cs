// Stand-in for the media library's Android helpers (FM.IceLink.Android.Utility): work dispatched to the phone's main thread.
using System;

namespace FM.IceLink.Android
{
	public static class Utility
	{
		/// <summary>Runs the action on the main looper: at once when already there, else posted (and waited for when synchronous).</summary>
		public static void DispatchToMainThread(Action action, bool synchronous = false)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			var looper = global::Android.OS.Looper.MainLooper ?? throw new InvalidOperationException("The main looper is not running.");
			if (looper.IsCurrentThread) action();
			else if (synchronous) global::Android.Host.AndroidHost.Run(action);
			else global::Android.Host.AndroidHost.Post(action);
		}
	}
}
