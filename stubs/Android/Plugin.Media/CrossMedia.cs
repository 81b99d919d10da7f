// Stand-in for Plugin.Media (not served): picking a photo from the gallery; the picker is the phone's gallery screen, which answers with the chosen file or none.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	/// <summary>A picked media file; the stream is opened on the file the picker returned.</summary>
	public class MediaFile : IDisposable
	{
		private bool disposed;

		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public Stream GetStream()
		{
			if (disposed)
				throw new ObjectDisposedException(nameof(MediaFile));
			return File.OpenRead(Path);
		}

		public void Dispose()
		{
			disposed = true;
		}
	}

	public class PickMediaOptions
	{
	}

	public interface IMedia
	{
		Task<bool> Initialize();
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		private static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new MediaImplementation());

		public static IMedia Current => implementation.Value;
	}

	/// <summary>PickPhotoAsync opens the phone's gallery and waits until the person picks a file or leaves it.</summary>
	public class MediaImplementation : IMedia
	{
		private bool initialized;

		public bool IsPickPhotoSupported => initialized;

		public Task<bool> Initialize()
		{
			initialized = true;
			return Task.FromResult(true);
		}

		public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
		{
			if (!initialized)
				throw new InvalidOperationException("Call Initialize first.");
			var data = await Android.Host.AndroidHost.AskPhone(new Android.Content.Intent(Android.Content.Intent.ActionGetContent).SetType("image/*"));
			return data?.Data == null ? null : new MediaFile(Android.Content.ContentResolver.PathOf(data.Data));
		}
	}
}
