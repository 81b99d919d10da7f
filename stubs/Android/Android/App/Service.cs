// Stand-in for Android.App.Service/IntentService and Android.App.Job.JobService: services the stand-in "OS" starts by intent.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

	[Flags]
	public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

	[Flags]
	public enum StopForegroundFlags { Detach = 2, Remove = 1, Legacy = 0 }

	public abstract class Service : ContextWrapper
	{
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public virtual void OnTaskRemoved(Intent rootIntent) { }

		/// <summary>The notification this service holds in the foreground, null when it is in the background.</summary>
		public Notification ForegroundNotification { get; private set; }
		public int ForegroundId { get; private set; }

		public void StartForeground(int id, Notification notification)
		{
			ForegroundId = id;
			ForegroundNotification = notification;
			Android.Host.AndroidHost.NotificationManager.Notify(id, notification);
		}

		/// <summary>
		/// The foreground service type is ignored here, while Android checks it against the types
		/// the manifest declares for the service.
		/// </summary>
		public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService foregroundServiceType) => StartForeground(id, notification);

		public void StopForeground(StopForegroundFlags flags)
		{
			if (ForegroundNotification != null && (flags & StopForegroundFlags.Remove) != 0) Android.Host.AndroidHost.NotificationManager.Cancel(ForegroundId);
			ForegroundNotification = null;
		}

		public void StopForeground(bool removeNotification) => StopForeground(removeNotification ? StopForegroundFlags.Remove : StopForegroundFlags.Detach);
		public void StopSelf() => Android.Host.AndroidHost.StopService(this);
		/// <summary>
		/// The start id is ignored here and the service always stops, while Android stops it only
		/// if startId is the most recent start request.
		/// </summary>
		public void StopSelf(int startId) => StopSelf();
		/// <summary>
		/// Always stops and returns true here, while Android returns false and keeps running when
		/// startId is not the latest start.
		/// </summary>
		public bool StopSelfResult(int startId) { StopSelf(); return true; }
	}

	/// <summary>Handles each start intent on one worker thread, then stops itself.</summary>
	public abstract class IntentService : Service
	{
		readonly object gate = new object();
		System.Threading.Tasks.Task worker = System.Threading.Tasks.Task.CompletedTask;
		int pending;

		protected IntentService() { }
		/// <summary>
		/// The name is ignored here, while Android uses it to name the worker thread.
		/// </summary>
		protected IntentService(string name) { }

		protected abstract void OnHandleIntent(Intent intent);

		public override IBinder OnBind(Intent intent) => null;

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (gate)
			{
				pending++;
				worker = worker.ContinueWith(_ =>
				{
					try { OnHandleIntent(intent); }
					catch (Exception e) { Android.Runtime.AndroidEnvironment.Raise(e); }
					lock (gate) if (--pending == 0) StopSelf();
				});
			}
			return StartCommandResult.NotSticky;
		}

		/// <summary>The work queued so far (the host's tests wait on it).</summary>
		public System.Threading.Tasks.Task Work { get { lock (gate) return worker; } }
	}
}

namespace Android.App.Job
{
	public class JobParameters : Java.Lang.Object
	{
		public JobParameters(int jobId, Android.OS.PersistableBundle extras) { JobId = jobId; Extras = extras; }
		public int JobId { get; }
		public Android.OS.PersistableBundle Extras { get; }
	}

	public abstract class JobService : Android.App.Service
	{
		public abstract bool OnStartJob(JobParameters @params);
		public abstract bool OnStopJob(JobParameters @params);
		public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;
		public void JobFinished(JobParameters @params, bool wantsReschedule) => Finished?.Invoke(@params, wantsReschedule);
		internal Action<JobParameters, bool> Finished;
	}
}
