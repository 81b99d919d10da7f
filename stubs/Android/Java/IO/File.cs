// Stand-in for Java.IO: files over the real file system.
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = Path.GetFullPath(path); }
		public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }
		public File(string parent, string child) : this(Path.Combine(parent, child)) { }
		public string AbsolutePath { get; }
		public string Path2 => AbsolutePath;
		public string Name => System.IO.Path.GetFileName(AbsolutePath);
		public string CanonicalPath => AbsolutePath;
		public File ParentFile => new File(System.IO.Path.GetDirectoryName(AbsolutePath));
		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
		public bool IsDirectory => Directory.Exists(AbsolutePath);
		public long Length() => System.IO.File.Exists(AbsolutePath) ? new FileInfo(AbsolutePath).Length : 0;
		/// <summary>
		/// Always returns true, even when the directory already existed. Java's mkdirs returns
		/// false when it creates nothing.
		/// </summary>
		public bool Mkdirs() { Directory.CreateDirectory(AbsolutePath); return true; }
		/// <summary>
		/// Removes a non-empty directory with all its contents. Java's delete fails on a directory
		/// that is not empty.
		/// </summary>
		public bool Delete()
		{
			if (System.IO.File.Exists(AbsolutePath)) { System.IO.File.Delete(AbsolutePath); return true; }
			if (Directory.Exists(AbsolutePath)) { Directory.Delete(AbsolutePath, true); return true; }
			return false;
		}
		/// <summary>The file is deleted when the process (the test host) ends.</summary>
		public void DeleteOnExit() { var path = AbsolutePath; System.AppDomain.CurrentDomain.ProcessExit += (s, e) => System.IO.File.Delete(path); }
		public File[] ListFiles() => Directory.Exists(AbsolutePath) ? Directory.EnumerateFileSystemEntries(AbsolutePath).Select(p => new File(p)).ToArray() : null;
		public Task<File[]> ListFilesAsync() => Task.Run(ListFiles);
		public static File CreateTempFile(string prefix, string suffix, File directory)
		{
			directory.Mkdirs();
			var path = System.IO.Path.Combine(directory.AbsolutePath, prefix + System.Guid.NewGuid().ToString("N") + suffix);
			System.IO.File.WriteAllBytes(path, new byte[0]);
			return new File(path);
		}
		public override string ToString() => AbsolutePath;
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}
}
