// Stand-in for Xamarin.Essentials.Preferences: typed values kept in a file in the app's data folder.
using System.Globalization;

namespace Xamarin.Essentials
{
	/// <summary>
	/// Offers only string, bool and int values, with no Clear or sharedName overloads, unlike
	/// Xamarin.Essentials.
	/// </summary>
	public static class Preferences
	{
		static readonly KeyValueFile store = new KeyValueFile("preferences.json");

		public static bool ContainsKey(string key) => store.TryGet(key, out _);

		public static void Remove(string key) => store.Remove(key);

		public static string Get(string key, string defaultValue) => store.TryGet(key, out var value) ? value : defaultValue;

		public static bool Get(string key, bool defaultValue) => store.TryGet(key, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;

		public static int Get(string key, int defaultValue) => store.TryGet(key, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

		public static void Set(string key, string value) => store.Set(key, value);

		public static void Set(string key, bool value) => store.Set(key, value.ToString());

		public static void Set(string key, int value) => store.Set(key, value.ToString(CultureInfo.InvariantCulture));
	}
}
