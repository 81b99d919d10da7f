// Stand-in for Plugin.Media (not served): picking a photo from the gallery; the picker is the platform's, which answers with the chosen file or none.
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

	/// <summary>
	/// PickPhotoAsync opens the gallery picker and waits until the platform (or the person using it)
	/// chooses a file with Choose or closes the picker with Cancel.
	/// </summary>
	public class MediaImplementation : IMedia
	{
		private TaskCompletionSource<MediaFile> pick;
		private bool initialized;

		public bool IsPickPhotoSupported => initialized;

		/// <summary>Whether a picker is open and waits for a choice.</summary>
		public bool IsPicking => pick != null && !pick.Task.IsCompleted;

		public Task<bool> Initialize()
		{
			initialized = true;
			return Task.FromResult(true);
		}

		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
		{
			if (!initialized)
				throw new InvalidOperationException("Call Initialize first.");
			pick?.TrySetResult(null);
			pick = new TaskCompletionSource<MediaFile>(TaskCreationOptions.RunContinuationsAsynchronously);
			return pick.Task;
		}

		public void Choose(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException(path);
			pick?.TrySetResult(new MediaFile(path));
		}

		public void Cancel()
		{
			pick?.TrySetResult(null);
		}
	}
}
