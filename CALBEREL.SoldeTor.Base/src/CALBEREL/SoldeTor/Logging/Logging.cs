/*
 * Declares the logging contracts and one shared age limit. ILog takes each description as a
 * Func<string>, so an implementation can build the text only when it writes an entry.
 * ILogWithLevel adds Info, Warn and Error calls. The compiler fills in their caller member and
 * line, and for the variants ending in 2 also the file path, through caller-info attributes. It
 * also gives access to the collected entries, a Clear call and a Changed event. ILogServerEvents
 * adds a write that carries a server push Result. Logging.MAX_AGE is a one-day TimeSpan.
 */
using System;
using System.Runtime.CompilerServices;

namespace CALBEREL.SoldeTor.Logging
{
	public interface ILog
	{
		void Write(Func<string> description);
		void Write(Func<string> description, Exception exception);
	}

	public interface ILogWithLevel : ILog
	{
		/// <summary>
		/// Leave callerMemberName and callerLineNumber out at call sites; passing them yourself
		/// replaces the values the compiler would supply.
		/// </summary>
		void Info(string tag, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0);
		void Info2(string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "");
		
		void Warn(string tag, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0);
		void Warn2(string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "");

		void Error(string tag, Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0);
		void Error2(Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "");

		string GetContent();
		void AddLogEntry(string logEntry);
		string GetLogEntries();
		void Clear();

		event Action Changed;
	}

	public interface ILogServerEvents : ILog
	{
		void Write(Func<string> description, CALBEREL.Atlas.Web.ServerPush.Base.Result result);
	}
}

namespace CALBEREL.SoldeTor.Base
{
	public static class Logging
	{
		public static readonly TimeSpan MAX_AGE = TimeSpan.FromDays(1);
	}
}
