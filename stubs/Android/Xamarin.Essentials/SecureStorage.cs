// Stand-in for Xamarin.Essentials.SecureStorage: string values kept in a file in the app's data folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class SecureStorage
	{
		static readonly KeyValueFile store = new KeyValueFile("securestorage.json");

		/// <summary>Null when nothing is stored under the key.</summary>
		public static Task<string> GetAsync(string key) => Task.FromResult(store.TryGet(key, out var value) ? value : null);

		/// <summary>Written before it returns, as the phone's own store does.</summary>
		public static Task SetAsync(string key, string value)
		{
			if (value == null) throw new System.ArgumentNullException(nameof(value));
			store.Set(key, value);
			return Task.CompletedTask;
		}

		public static bool Remove(string key) => store.Remove(key);
	}
}
