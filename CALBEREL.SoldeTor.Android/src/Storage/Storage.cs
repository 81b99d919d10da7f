/*
 * Android storage service whose PickDocument completes at once with a null stream on every call.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Android.Storage
{
	public class Storage : SoldeTor.Storage.IStorage
	{
		public Task<Stream> PickDocument()
		{
			return Task.FromResult((Stream)null);
		}
	}
}
