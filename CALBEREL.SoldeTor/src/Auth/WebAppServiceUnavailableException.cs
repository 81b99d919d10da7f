using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Captures a web app service unavailable exception.
	/// </summary>
	public class WebAppServiceUnavailableException : Exception
	{
	}
}
