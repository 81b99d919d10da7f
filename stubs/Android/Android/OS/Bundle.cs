// Stand-in for Android.OS.BaseBundle/Bundle/PersistableBundle: typed key/value maps.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public abstract class BaseBundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public int Size() => values.Count;
		public bool IsEmpty => values.Count == 0;
		public bool ContainsKey(string key) => key != null && values.ContainsKey(key);
		/// <summary>
		/// Returns a copy, so removing from it leaves the bundle unchanged, unlike Android, where
		/// the key set is a live view of the map.
		/// </summary>
		public ICollection<string> KeySet() => values.Keys.ToList();
		public void Remove(string key) => values.Remove(key);
		public void Clear() => values.Clear();
		public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? Java.Lang.Object.FromValue(v) : null;

		T Read<T>(string key, T defaultValue) => key != null && values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

		public void PutString(string key, string value) => values[key] = value;
		public void PutInt(string key, int value) => values[key] = value;
		public void PutLong(string key, long value) => values[key] = value;
		public void PutBoolean(string key, bool value) => values[key] = value;
		public void PutDouble(string key, double value) => values[key] = value;
		public void PutStringArray(string key, string[] value) => values[key] = value;
		public string GetString(string key) => Read<string>(key, null);
		public string GetString(string key, string defaultValue) => Read(key, defaultValue);
		public int GetInt(string key) => Read(key, 0);
		public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
		public long GetLong(string key) => Read(key, 0L);
		public long GetLong(string key, long defaultValue) => Read(key, defaultValue);
		public bool GetBoolean(string key) => Read(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
		public double GetDouble(string key) => Read(key, 0d);
		public double GetDouble(string key, double defaultValue) => Read(key, defaultValue);
		public string[] GetStringArray(string key) => Read<string[]>(key, null);

		internal void CopyFrom(BaseBundle other) { foreach (var pair in other.values) values[pair.Key] = pair.Value; }

		public override string ToString() => $"{GetType().Name}[{{{string.Join(", ", values.Select(p => $"{p.Key}={p.Value}"))}}}]";
	}

	public sealed class Bundle : BaseBundle
	{
		public Bundle() { }
		public Bundle(Bundle other) { if (other != null) CopyFrom(other); }
		public void PutAll(Bundle other) { if (other != null) CopyFrom(other); }
		public void PutParcelable(string key, Java.Lang.Object value) => values[key] = value;
		public T GetParcelable<T>(string key) where T : class => values.TryGetValue(key, out var v) ? v as T : null;
		public Java.Lang.Object GetParcelable(string key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
		public void PutBundle(string key, Bundle value) => values[key] = value;
		public Bundle GetBundle(string key) => values.TryGetValue(key, out var v) ? v as Bundle : null;
		internal void PutObject(string key, object value) => values[key] = value;
		internal object GetObject(string key) => values.TryGetValue(key, out var v) ? v : null;
	}

	public sealed class PersistableBundle : BaseBundle
	{
		public PersistableBundle() { }
		public PersistableBundle(PersistableBundle other) { if (other != null) CopyFrom(other); }
	}

	public interface IParcelable { }
}
