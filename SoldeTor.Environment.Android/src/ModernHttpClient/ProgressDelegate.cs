/*
 * Defines a callback signature that receives three byte counts for reporting progress.
 */
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Square.OkHttp3;

namespace ModernHttpClient
{
	public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);
}
