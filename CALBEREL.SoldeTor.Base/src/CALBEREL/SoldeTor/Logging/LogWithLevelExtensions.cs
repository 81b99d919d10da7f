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

		/// <summary>
		/// Info without a message: logs where it was called from.
		/// </summary>
		public static void Info(this ILogWithLevel log, [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
		{
			log.Info2(string.Empty, callerMemberName, callerLineNumber, filePath);
		}
	}
}
