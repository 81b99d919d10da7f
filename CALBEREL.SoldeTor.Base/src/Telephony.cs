/*
 * Holds telephony limits: a five-second activation limit and a validity limit for main numbers.
 */
using System;

namespace CALBEREL.SoldeTor.Base
{
	public static class Telephony
	{
		public static readonly TimeSpan ACTIVATE_LIMIT = TimeSpan.FromSeconds(5);
		public static readonly double ANYDEVICE_VALIDITYLIMIT_MAINNUMBERS = 30;
	}
}
