using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Captures a web app login exception.
	/// </summary>
	public class WebAppLoginException : Exception
	{
	}
}
