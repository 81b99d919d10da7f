// Stand-in for Google Play services (Android.Gms.Common/Extensions): the stand-in phone has them.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
		public const int ServiceVersionUpdateRequired = 2;
		public const int ServiceDisabled = 3;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>The host may take Play services away.</summary>
		public static int Availability { get; set; } = ConnectionResult.Success;
		/// <summary>
		/// The context is ignored and no device check is made: the result is whatever Availability
		/// holds.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Android.Content.Context context) => Availability;
		public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled;
		public string GetErrorString(int errorCode) => errorCode switch { 0 => "SUCCESS", 1 => "SERVICE_MISSING", 2 => "SERVICE_VERSION_UPDATE_REQUIRED", 3 => "SERVICE_DISABLED", _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")" };
	}
}

namespace Android.Gms.Tasks
{
	/// <summary>A Play services task: completes with a result or an exception.</summary>
	public class Task : Java.Lang.Object
	{
		readonly System.Threading.Tasks.Task<Java.Lang.Object> inner;
		public Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) { this.inner = inner; }
		public bool IsComplete => inner.IsCompleted;
		public bool IsSuccessful => inner.Status == TaskStatus.RanToCompletion;
		/// <summary>
		/// Read before completion, Result blocks until the task ends, where Play services throws
		/// IllegalStateException.
		/// </summary>
		public Java.Lang.Object Result => inner.Result;
		internal System.Threading.Tasks.Task<Java.Lang.Object> AsTask() => inner;
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.AsTask().GetAwaiter();
		public static System.Threading.Tasks.Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task task) => task.AsTask();
	}
}
