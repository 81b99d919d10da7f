/*
 * Holds the fifteen-second timeout for VDir searches.
 */
using System;

namespace CALBEREL.SoldeTor.Base
{
	public static class VDir
	{
		public static readonly TimeSpan SEARCH_TIMEOUT = TimeSpan.FromSeconds(15);
	}
}
