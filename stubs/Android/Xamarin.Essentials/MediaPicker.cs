// Stand-in for Xamarin.Essentials.MediaPicker/FileResult: asks the phone's gallery or camera (as Essentials does with GET_CONTENT and IMAGE_CAPTURE) and returns the photo the person picks or takes, null when cancelled.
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
		public static async Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
		{
			var data = await global::Android.Host.AndroidHost.AskPhone(new global::Android.Content.Intent(global::Android.Content.Intent.ActionGetContent).SetType("image/*"));
			return data?.Data == null ? null : new FileResult(global::Android.Content.ContentResolver.PathOf(data.Data));
		}

		/// <summary>The camera writes the photo to a new file in the app's cache folder.</summary>
		public static async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
		{
			var path = Path.Combine(global::Android.Host.AndroidHost.DataDirectory, "cache", Guid.NewGuid().ToString("N") + ".jpg");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var intent = new global::Android.Content.Intent(global::Android.Provider.MediaStore.ActionImageCapture);
			intent.PutExtra(global::Android.Provider.MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(new global::Java.IO.File(path)));
			return await global::Android.Host.AndroidHost.AskPhone(intent) == null ? null : new FileResult(path);
		}
	}
}
