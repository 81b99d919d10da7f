// Stand-in for Xamarin.Essentials.FileSystem: the app's private data folder (the Android host may set it at boot).
using System.IO;

namespace Xamarin.Essentials
{
	public static class FileSystem
	{
		static string appDataDirectory;

		/// <summary>The app's data folder; defaults to a folder under the user's local app data (or temp).</summary>
		public static string AppDataDirectory
		{
			get
			{
				if (appDataDirectory == null)
				{
					var root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
					appDataDirectory = Path.Combine(root, "SoldeTor");
				}
				Directory.CreateDirectory(appDataDirectory);
				return appDataDirectory;
			}
			set => appDataDirectory = value;
		}
	}
}
