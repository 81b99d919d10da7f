// Stand-in helper for Preferences and SecureStorage: a JSON key/value file in the app's data folder, read and written on each call.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
	/// <summary>
	/// Keeps string pairs in one JSON file that is reloaded and rewritten on each call under one
	/// lock, saving through a temporary file that then replaces it.
	/// </summary>
	internal sealed class KeyValueFile
	{
		readonly string fileName;
		readonly object gate = new object();

		public KeyValueFile(string fileName) { this.fileName = fileName; }

		string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

		Dictionary<string, string> Load()
		{
			var path = FilePath;
			if (!File.Exists(path)) return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
		}

		void Save(Dictionary<string, string> values)
		{
			var path = FilePath;
			var temp = path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(values));
			File.Move(temp, path, true);
		}

		public bool TryGet(string key, out string value)
		{
			lock (gate) return Load().TryGetValue(key, out value);
		}

		public void Set(string key, string value)
		{
			lock (gate)
			{
				var values = Load();
				if (value == null) values.Remove(key); else values[key] = value;
				Save(values);
			}
		}

		public bool Remove(string key)
		{
			lock (gate)
			{
				var values = Load();
				var removed = values.Remove(key);
				if (removed) Save(values);
				return removed;
			}
		}
	}
}
