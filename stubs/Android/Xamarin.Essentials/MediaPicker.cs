// Stand-in for Xamarin.Essentials.MediaPicker/FileResult: returns the photo the user picks or takes (the host hands it in), null when cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public class MediaPickerOptions
	{
		public string Title { get; set; }
	}

	public class FileResult
	{
		public FileResult(string fullPath)
		{
			FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
			FileName = Path.GetFileName(fullPath);
		}

		public string FullPath { get; }
		public string FileName { get; set; }

		public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
	}

	public static class MediaPicker
	{
		/// <summary>The file the user chooses at the next pick or capture; null means the user cancels. It is used once.</summary>
		public static string NextPhotoPath { get; set; }

		public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

		public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

		static FileResult Take()
		{
			var path = NextPhotoPath;
			NextPhotoPath = null;
			return path == null ? null : new FileResult(path);
		}
	}
}
