// Stand-in for Android.OS.Looper/Handler: the app's main thread is a message loop; awaits on it come back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		static Looper mainLooper;
		[ThreadStatic] static Looper current;

		readonly object gate = new object();
		readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
		long sequence;
		bool busy;
		Thread thread;

		public static Looper MainLooper => mainLooper;
		public static Looper MyLooper() => current;
		public Thread Thread => thread;
		public bool IsCurrentThread => current == this;

		/// <summary>Starts the process's main looper on its own thread (the host does this at boot).</summary>
		public static Looper StartMainLooper()
		{
			if (mainLooper != null) return mainLooper;
			var looper = new Looper();
			// Unlike Android, where the main looper runs on the process's first thread, here it
			// runs on a new background thread, which does not keep the process alive.
			looper.thread = new Thread(looper.Loop) { IsBackground = true, Name = "main" };
			mainLooper = looper;
			looper.thread.Start();
			return looper;
		}

		void Loop()
		{
			current = this;
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
			while (true)
			{
				Action next = null;
				lock (gate)
				{
					while (next == null)
					{
						var now = System.Environment.TickCount64;
						var index = -1;
						for (var i = 0; i < queue.Count; i++)
							if (index < 0 || queue[i].due < queue[index].due || (queue[i].due == queue[index].due && queue[i].seq < queue[index].seq)) index = i;
						if (index >= 0 && queue[index].due <= now) { next = queue[index].action; queue.RemoveAt(index); busy = true; }
						else { busy = false; Monitor.PulseAll(gate); Monitor.Wait(gate, index < 0 ? Timeout.Infinite : (int)Math.Max(1, queue[index].due - now)); }
					}
				}
				try { next(); }
				catch (Exception exception) { Android.Runtime.AndroidEnvironment.Raise(exception); }
			}
		}

		internal void Enqueue(Action action, long delayMillis = 0)
		{
			lock (gate)
			{
				queue.Add((System.Environment.TickCount64 + Math.Max(0, delayMillis), sequence++, action));
				Monitor.PulseAll(gate);
			}
		}

		internal void Remove(Action action)
		{
			lock (gate) queue.RemoveAll(e => e.action == action);
		}

		/// <summary>Waits until no message is due and the loop is idle (delayed messages may remain).</summary>
		public bool WaitIdle(int timeoutMillis)
		{
			if (IsCurrentThread) return false;
			var end = System.Environment.TickCount64 + timeoutMillis;
			lock (gate)
			{
				while (busy || queue.Exists(e => e.due <= System.Environment.TickCount64))
				{
					var left = end - System.Environment.TickCount64;
					if (left <= 0) return false;
					Monitor.Wait(gate, (int)Math.Min(left, 20));
				}
			}
			return true;
		}
	}

	/// <summary>Posts continuations to the looper it belongs to.</summary>
	public sealed class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper looper;
		public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
		public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state));
		public override void Send(SendOrPostCallback d, object state)
		{
			if (looper.IsCurrentThread) { d(state); return; }
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				looper.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}
		public override SynchronizationContext CreateCopy() => this;
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;
		/// <summary>
		/// A thread without a looper falls back to the main looper here, unlike Android, where this
		/// constructor throws on such a thread.
		/// </summary>
		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
		public Handler(Looper looper) { this.looper = looper ?? Looper.MainLooper; }
		public Looper Looper => looper;
		public bool Post(Action action) { looper.Enqueue(action); return true; }
		public bool Post(Java.Lang.IRunnable runnable) { looper.Enqueue(runnable.Run); return true; }
		public bool PostDelayed(Action action, long delayMillis) { looper.Enqueue(action, delayMillis); return true; }
		public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) { looper.Enqueue(runnable.Run, delayMillis); return true; }
		public void RemoveCallbacks(Action action) => looper.Remove(action);
	}
}
