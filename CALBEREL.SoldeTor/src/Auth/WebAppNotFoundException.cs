using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Captures a web app not found exception.
	/// </summary>
	public class WebAppNotFoundException : Exception
	{
	}
}
