/*
 * A platform subclass picks a document and returns it as a stream; callers reach it through the
 * settable static Instance.
 */
using System.IO;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Storage
{
    public abstract class Storage : IStorage
    {
        public static IStorage Instance { get; set; }

        public abstract Task<Stream> PickDocument();
    }
}
