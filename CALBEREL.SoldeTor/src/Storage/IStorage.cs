/*
 * Asynchronously picks a document and returns its content as a Stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Storage {
	public interface IStorage {
		Task<Stream> PickDocument();
	}
}
