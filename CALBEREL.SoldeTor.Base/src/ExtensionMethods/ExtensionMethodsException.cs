/*
 * Turns an exception into display text. By default that is its Message; with
 * returnDetailedException it is the full ToString output. The text is trimmed of surrounding
 * whitespace and trailing periods. Blank text falls back to the type's full name, and a null
 * exception gives an empty string.
 */
using System;

namespace CALBEREL.SoldeTor.Base.ExtensionMethods
{
	public static class ExtensionMethodsException
	{
		public static string Format(this Exception exception, bool returnDetailedException = false)
		{
			if (exception == null)
			{
				return String.Empty;
			}

			string description = null;

			if (returnDetailedException)
			{
				if (String.IsNullOrWhiteSpace(description = exception.ToString()))
				{
					return exception.GetType().FullName;
				}

				// TrimEnd removes every trailing period, so "Failed..." becomes "Failed".
				return description.Trim().TrimEnd('.');
			}
			else
			{
				if (String.IsNullOrWhiteSpace(description = exception.Message))
				{
					return exception.GetType().FullName;
				}

				return description.Trim().TrimEnd('.');
			}
		}
	}
}
