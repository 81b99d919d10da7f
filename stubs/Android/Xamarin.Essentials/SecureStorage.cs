// Stand-in for Xamarin.Essentials.SecureStorage: string values kept in a file in the app's data folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class SecureStorage
	{
		static readonly KeyValueFile store = new KeyValueFile("securestorage.json");

		/// <summary>Null when nothing is stored under the key.</summary>
		public static Task<string> GetAsync(string key) => Task.Run(() => store.TryGet(key, out var value) ? value : null);

		public static Task SetAsync(string key, string value)
		{
			if (value == null) throw new System.ArgumentNullException(nameof(value));
			return Task.Run(() => store.Set(key, value));
		}

		public static bool Remove(string key) => store.Remove(key);
	}
}
