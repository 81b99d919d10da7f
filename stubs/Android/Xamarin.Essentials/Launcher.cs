// Stand-in for Xamarin.Essentials.Launcher: hands the URI to the "system" (recorded, and raised for the host to show).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class Launcher
	{
		static readonly List<Uri> opened = new List<Uri>();

		/// <summary>Raised for each URI the app asks the system to open.</summary>
		public static event Action<Uri> Opened;

		public static IReadOnlyList<Uri> OpenedUris { get { lock (opened) return opened.ToArray(); } }

		public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

		public static Task OpenAsync(Uri uri)
		{
			if (uri == null) throw new ArgumentNullException(nameof(uri));
			lock (opened) opened.Add(uri);
			Opened?.Invoke(uri);
			return Task.CompletedTask;
		}
	}
}
