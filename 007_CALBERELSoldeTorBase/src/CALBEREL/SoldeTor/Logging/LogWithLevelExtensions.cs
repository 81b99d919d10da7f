using System;
using System.Runtime.CompilerServices;

namespace CALBEREL.SoldeTor.Logging
{
	public static class LogWithLevelExtensions
	{
		/// <summary>
		/// Error without a tag: the same entry as Error2, so the loggers need no further member.
		/// </summary>
		public static void Error(this ILogWithLevel log, Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
		{
			log.Error2(ex, message, callerMemberName, callerLineNumber, filePath);
		}
	}
}
