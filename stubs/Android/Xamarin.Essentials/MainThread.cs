// Stand-in for Xamarin.Essentials.MainThread: runs work on the Android stand-in's main looper (inline when none is running).
using System;
using System.Threading.Tasks;
using Android.OS;

namespace Xamarin.Essentials
{
	public static class MainThread
	{
		/// <summary>
		/// When no main looper exists, this is true on every thread, so work runs inline at once;
		/// on an Android device the main looper always exists.
		/// </summary>
		public static bool IsMainThread => Looper.MainLooper == null || Looper.MainLooper.IsCurrentThread;

		public static void BeginInvokeOnMainThread(Action action)
		{
			if (IsMainThread) action();
			else new Handler(Looper.MainLooper).Post(action);
		}

		public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
		{
			if (IsMainThread) return Task.FromResult(func());
			var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			BeginInvokeOnMainThread(() =>
			{
				try { completion.SetResult(func()); }
				catch (Exception exception) { completion.SetException(exception); }
			});
			return completion.Task;
		}

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
		{
			var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			BeginInvokeOnMainThread(async () =>
			{
				try { completion.SetResult(await funcTask()); }
				catch (Exception exception) { completion.SetException(exception); }
			});
			return completion.Task;
		}
	}
}
