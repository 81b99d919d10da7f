/*
 * Base for a shared file that subclasses describe by path and type and read through GetStream.
 * Path starts as null and Type as Unknown.
 */
using System.IO;

namespace CALBEREL.SoldeTor.Environment
{
    public abstract class SharedFile : ISharedFile
    {
        public string Path { get; protected set; }

        public SharedFileTypes Type { get; protected set; }

        public abstract Stream GetStream();

        public SharedFile()
        {
            Path = null;
            Type = SharedFileTypes.Unknown;
        }
    }
}
