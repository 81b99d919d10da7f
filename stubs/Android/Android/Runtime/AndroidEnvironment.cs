// Stand-in for Android.Runtime: unhandled-exception routing, resource-id refresh, enum marker attributes and JavaCast.
using System;

namespace Android.Runtime
{
	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>An exception escaped a callback on a platform thread: the app's handlers may mark it handled, else the host records it as a crash.</summary>
		public static void Raise(Exception exception)
		{
			var args = new RaiseThrowableEventArgs(exception);
			try { UnhandledExceptionRaiser?.Invoke(null, args); } catch { }
			if (!args.Handled) Android.Host.AndroidHost.Crashed(exception);
		}
	}

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public static class Extensions
	{
		public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T;
		public static T JavaCast<T>(this object instance) where T : class => instance as T;
	}
}
