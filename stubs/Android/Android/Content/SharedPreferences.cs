// Stand-in for Android.Content.ISharedPreferences: named preference files kept as JSON in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.Content
{
	public interface ISharedPreferences : System.IDisposable
	{
		bool Contains(string key);
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		bool GetBoolean(string key, bool defValue);
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
		IDictionary<string, object> All { get; }
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : System.IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly string path;
		readonly Dictionary<string, JsonElement> values;

		SharedPreferences(string path)
		{
			this.path = path;
			values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
		}

		internal static SharedPreferences Open(string name)
		{
			lock (open)
			{
				var path = Path.Combine(Android.Host.AndroidHost.DataDirectory, "shared_prefs", name + ".json");
				if (!open.TryGetValue(path, out var prefs)) open[path] = prefs = new SharedPreferences(path);
				return prefs;
			}
		}

		internal static void Forget() { lock (open) open.Clear(); }

		bool TryGet(string key, out JsonElement value) { lock (values) return values.TryGetValue(key, out value); }
		public bool Contains(string key) => TryGet(key, out _);
		public string GetString(string key, string defValue) => TryGet(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defValue;
		/// <summary>
		/// A key holding another type gives defValue here, where Android throws ClassCastException;
		/// the same holds for the other getters.
		/// </summary>
		public int GetInt(string key, int defValue) => TryGet(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defValue;
		public long GetLong(string key, long defValue) => TryGet(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : defValue;
		public float GetFloat(string key, float defValue) => TryGet(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defValue;
		public bool GetBoolean(string key, bool defValue) => TryGet(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : defValue;
		public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => TryGet(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(e => e.GetString()).ToList() : defValues;
		/// <summary>
		/// Every value comes back as its JSON text in a string, where Android's All gives typed
		/// values such as integers, booleans or string sets.
		/// </summary>
		public IDictionary<string, object> All { get { lock (values) return values.ToDictionary(p => p.Key, p => (object)p.Value.ToString()); } }
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences owner;
			readonly Dictionary<string, JsonElement?> changes = new Dictionary<string, JsonElement?>();
			bool clear;
			public Editor(SharedPreferences owner) { this.owner = owner; }
			ISharedPreferencesEditor Put(string key, object value) { changes[key] = JsonSerializer.SerializeToElement(value); return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => values == null ? Remove(key) : Put(key, values.ToArray());
			public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }
			public ISharedPreferencesEditor Clear() { clear = true; return this; }
			/// <summary>
			/// Apply writes the file at once on the caller's thread, where Android updates memory
			/// at once and writes to disk in the background.
			/// </summary>
			public void Apply() => Commit();
			public bool Commit()
			{
				lock (owner.values)
				{
					if (clear) owner.values.Clear();
					foreach (var change in changes)
						if (change.Value.HasValue) owner.values[change.Key] = change.Value.Value; else owner.values.Remove(change.Key);
					changes.Clear();
					clear = false;
					Directory.CreateDirectory(Path.GetDirectoryName(owner.path));
					File.WriteAllText(owner.path, JsonSerializer.Serialize(owner.values));
				}
				return true;
			}
		}
	}
}
