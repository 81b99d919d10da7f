// Stand-in for Java.Lang (Xamarin.Android's Java bindings): the base object, boxed values, exceptions, runnables.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public Object() { }
		/// <summary>
		/// Always IntPtr.Zero in this stub. In Xamarin.Android, Handle is the object's JNI
		/// reference.
		/// </summary>
		public IntPtr Handle => IntPtr.Zero;
		public bool IsDisposed { get; private set; }
		public virtual Class Class => Class.FromType(GetType());
		public void Dispose() { Dispose(true); IsDisposed = true; }
		protected virtual void Dispose(bool disposing) { }
		public virtual string ToString2() => ToString();

		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Integer(value);
		public static implicit operator Object(long value) => new Long(value);
		public static implicit operator Object(bool value) => new Boolean(value);
		public static implicit operator Object(double value) => new Double(value);
		public static explicit operator string(Object value) => value?.ToString();
		public static explicit operator int(Object value) => ((Integer)value).Value;
		public static explicit operator long(Object value) => ((Long)value).Value;
		public static explicit operator bool(Object value) => ((Boolean)value).Value;
		public static explicit operator double(Object value) => ((Double)value).Value;

		/// <summary>Wraps a .NET value the way the bindings box it for Java.</summary>
		public static Object FromValue(object value) => value switch
		{
			null => null,
			Object o => o,
			string s => new String(s),
			int i => new Integer(i),
			long l => new Long(l),
			bool b => new Boolean(b),
			double d => new Double(d),
			float f => new Double(f),
			_ => new Boxed(value)
		};

		/// <summary>The .NET value inside a boxed Java value.</summary>
		public virtual object ToValue() => this;
	}

	public sealed class Boxed : Object
	{
		public Boxed(object value) { Value = value; }
		public object Value { get; }
		public override object ToValue() => Value;
		public override string ToString() => Value?.ToString();
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override object ToValue() => value;
		public override string ToString() => value;
		public override bool Equals(object obj) => obj is String s && s.value == value;
		public override int GetHashCode() => value?.GetHashCode() ?? 0;
	}

	public sealed class Integer : Object
	{
		public Integer(int value) { Value = value; }
		public int Value { get; }
		public int IntValue() => Value;
		public override object ToValue() => Value;
		public override string ToString() => Value.ToString();
	}

	public sealed class Long : Object
	{
		public Long(long value) { Value = value; }
		public long Value { get; }
		public long LongValue() => Value;
		public override object ToValue() => Value;
		public override string ToString() => Value.ToString();
	}

	public sealed class Boolean : Object
	{
		public Boolean(bool value) { Value = value; }
		public bool Value { get; }
		public bool BooleanValue() => Value;
		public override object ToValue() => Value;
		public override string ToString() => Value ? "true" : "false";
	}

	public sealed class Double : Object
	{
		public Double(double value) { Value = value; }
		public double Value { get; }
		public double DoubleValue() => Value;
		public override object ToValue() => Value;
		/// <summary>
		/// Gives .NET's invariant form, so 1.0 prints as "1". Java's Double.toString prints "1.0".
		/// </summary>
		public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public sealed class Class : Object
	{
		Class(Type type) { Type = type; }
		public Type Type { get; }
		public string Name => Type.FullName;
		public string SimpleName => Type.Name;
		public static Class FromType(Type type) => new Class(type);
		public override string ToString() => "class " + Type.FullName;
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception inner) : base(message, inner) { }
		public virtual string LocalizedMessage => Message;
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(string message, System.Exception inner) : base(message, inner) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }
		public IllegalStateException(string message) : base(message) { }
	}

	public class SecurityException : RuntimeException
	{
		public SecurityException() { }
		public SecurityException(string message) : base(message) { }
	}

	public interface IRunnable
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action action;
		public Runnable(Action action) { this.action = action; }
		public void Run() => action?.Invoke();
	}

	public class Thread : Object
	{
		readonly System.Threading.Thread thread;
		/// <summary>
		/// Every thread here is a background thread and does not keep the process alive. A Java
		/// thread started from the main thread is non-daemon and does keep the process alive.
		/// </summary>
		public Thread(Action action) { thread = new System.Threading.Thread(() => action()) { IsBackground = true }; }
		public Thread(IRunnable runnable) : this(runnable.Run) { }
		public void Start() => thread.Start();
		public void Join() => thread.Join();
		public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000L / System.Diagnostics.Stopwatch.Frequency);
	}
}
