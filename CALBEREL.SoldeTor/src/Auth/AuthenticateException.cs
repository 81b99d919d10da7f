using CALBEREL.GUI.Framework;
using System;

namespace CALBEREL.SoldeTor.Auth
{
	/// <summary>
	/// Captures an exception thrown during authentication.
	/// </summary>
	public class AuthenticateException : Exception
	{
		/// <summary>
		/// Creates an <see cref="AuthenticateException"/>>.
		/// </summary>
		/// <param name="validationResult">Specifies the associated <see cref="FRWCredentialsValidationResult"/>.</param>
		public AuthenticateException(FRWCredentialsValidationResult validationResult)
		{
			// The message stays the base default; use the two-argument constructor to attach text.
			ValidationResult = validationResult;
		}

		/// <summary>
		/// Creates an <see cref="AuthenticateException"/>>.
		/// </summary>
		/// <param name="validationResult">Specifies the associated <see cref="FRWCredentialsValidationResult"/>.</param>
		/// <param name="message">Specifies the message that describes the error.</param>
		public AuthenticateException(FRWCredentialsValidationResult validationResult, string message)
			: base(message)
		{
			ValidationResult = validationResult;
		}

		/// <summary>
		/// Creates an <see cref="AuthenticateException"/>>.
		/// </summary>
		/// <param name="message">Specifies the message that describes the error.</param>
		public AuthenticateException(string message)
			: base(message)
		{
			// A message-only failure carries Unknown, so handlers switching on ValidationResult
			// must handle Unknown as well as the specific results.
			ValidationResult = FRWCredentialsValidationResult.Unknown;
		}

		/// <summary>
		/// Gets the validation result.
		/// </summary>
		public FRWCredentialsValidationResult ValidationResult { get; private set; }
	}
}
