// Stand-in for Java.Util.Concurrent: executors over .NET threads, and the atomic integer.
using System.Collections.Concurrent;
using System.Threading;

namespace Java.Util.Concurrent
{
	public interface IExecutor
	{
		void Execute(Java.Lang.IRunnable command);
	}

	public interface IExecutorService : IExecutor
	{
		void Shutdown();
	}

	public static class Executors
	{
		public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

		sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
		{
			readonly BlockingCollection<Java.Lang.IRunnable> queue = new BlockingCollection<Java.Lang.IRunnable>();

			public SingleThreadExecutor()
			{
				new Thread(() => { foreach (var r in queue.GetConsumingEnumerable()) { try { r.Run(); } catch (System.Exception e) { Android.Runtime.AndroidEnvironment.Raise(e); } } }) { IsBackground = true, Name = "executor" }.Start();
			}

			/// <summary>
			/// After Shutdown, BlockingCollection.Add throws InvalidOperationException. A Java
			/// executor rejects the task with RejectedExecutionException.
			/// </summary>
			public void Execute(Java.Lang.IRunnable command) => queue.Add(command);
			public void Shutdown() => queue.CompleteAdding();
		}
	}
}

namespace Java.Util.Concurrent.Atomic
{
	public class AtomicInteger : Java.Lang.Object
	{
		int value;
		public AtomicInteger() { }
		public AtomicInteger(int initialValue) { value = initialValue; }
		public int Get() => Volatile.Read(ref value);
		public void Set(int newValue) => Volatile.Write(ref value, newValue);
		public int IncrementAndGet() => Interlocked.Increment(ref value);
		public int DecrementAndGet() => Interlocked.Decrement(ref value);
		public int GetAndIncrement() => Interlocked.Increment(ref value) - 1;
		public int GetAndSet(int newValue) => Interlocked.Exchange(ref value, newValue);
		public bool CompareAndSet(int expect, int update) => Interlocked.CompareExchange(ref value, update, expect) == expect;
	}

	public class AtomicBoolean : Java.Lang.Object
	{
		int value;
		public AtomicBoolean() { }
		public AtomicBoolean(bool initialValue) { value = initialValue ? 1 : 0; }
		public bool Get() => Volatile.Read(ref value) != 0;
		public void Set(bool newValue) => Volatile.Write(ref value, newValue ? 1 : 0);
		public bool CompareAndSet(bool expect, bool update) => Interlocked.CompareExchange(ref value, update ? 1 : 0, expect ? 1 : 0) == (expect ? 1 : 0);
	}
}
