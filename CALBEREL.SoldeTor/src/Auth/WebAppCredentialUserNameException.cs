using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Captures an exception thrown during authentication.
	/// </summary>
	public class WebAppCredentialUserNameException : Exception
	{

	}
}
