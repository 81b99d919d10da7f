/*
 * Keeps one awaitable TaskCompletionSource per request code so that a result arriving later can be
 * delivered. Register hands out the task, and Finish, Cancel or Fail complete it and remove the
 * entry, all under a lock on the dictionary. Instance is one shared object for each pair of type
 * arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Android.Classes.Environment
{
	class PendingRequests<TRequestCode, TResult>
	{
		public static PendingRequests<TRequestCode, TResult> Instance { get; } = new();

		private readonly Dictionary<TRequestCode, TaskCompletionSource<TResult>> _pending = new();

		PendingRequests()
		{
		}

		public Task<TResult> Register(TRequestCode requestCode)
		{
			lock (_pending)
			{
				// Registering a code that is already pending returns the same task, so both
				// callers receive the same outcome.
				if (!_pending.TryGetValue(requestCode, out var tcs))
				{
					tcs = new TaskCompletionSource<TResult>();
					_pending.Add(requestCode, tcs);
				}

				return tcs.Task;
			}
		}

		public bool Finish(TRequestCode requestCode, TResult result)
		{
			lock (_pending)
			{
				// Returns false when the code is not pending. After removal, the next Register for
				// that code starts a fresh task.
				if (_pending.Remove(requestCode, out var tcs))
					return tcs.TrySetResult(result);
			}

			return false;
		}

		public bool Cancel(TRequestCode requestCode)
		{
			lock (_pending)
			{
				if (_pending.Remove(requestCode, out var tcs))
					return tcs.TrySetCanceled();
			}

			return false;
		}

		public bool Fail(TRequestCode requestCode, Java.Lang.Exception ex)
		{
			lock (_pending)
			{
				if (_pending.Remove(requestCode, out var tcs))
					return tcs.TrySetException(ex);
			}

			return false;
		}
	}
}
