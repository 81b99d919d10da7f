using System;
using System.IO;
using System.Runtime.CompilerServices;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Softphone.Core.Logging
{

	/// <summary>
	/// Softphone log
	/// </summary>
	public class LogSoftphone : ILogWithLevel
	{
		/// <summary>
		/// Singleton instance, set through <see cref="LogSoftphone.Init(ILogSoftphoneOutput)"/>
		/// </summary>
		public static ILogWithLevel Instance;

		/// <summary>
		/// Initializes the singleton with the actual log writer
		/// </summary>
		/// <param name="output">
		/// Softphone specific log writer
		/// </param>
		public static void Init(ILogSoftphoneOutput output)
		{
			// Instance stays null until this runs, so Init must come before any logging through
			// it. Calling it again replaces the instance.
			Instance = new LogSoftphone(output);
		}

		/// <summary>
		/// Log output which actually writes messages.
		/// </summary>
		private readonly ILogSoftphoneOutput _output;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="output">
		/// Log output
		/// </param>
		private LogSoftphone(ILogSoftphoneOutput output)
		{
			_output = output;
		}

		/// <summary>
		/// Writes an info to the log
		/// </summary>
		/// <param name="tag">
		/// Any description which represents a certain topic, e.g. ClassName in orderto see where a log entry hails from.
		/// </param>
		/// <param name="message">
		/// Message
		/// </param>
		/// <param name="callerMemberName">
		/// Caller member name. This should be filled by the compiler (do not pass any value).
		/// </param>
		/// <param name="callerLineNumber">
		/// Caller line number. This should be filled by the compiler (do not pass any value).
		/// </param>
		public void Info(string tag, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
		{
			// The Enabled check comes first, so nothing is built or timestamped while output is
			// off.
			if (!_output.Enabled)
			{
				return;
			}

			Write(Types.Information, tag, message, callerMemberName, callerLineNumber);
		}

		/// <summary>
		/// Writes an info to the log
		/// </summary>
		/// <param name="message">
		/// Message
		/// </param>
		public void Info2(
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			if (!_output.Enabled)
			{
				return;
			}

			// Unlike Info, the caller data is not filled in by the compiler here. Callers forward
			// values they captured themselves, and filePath becomes the tag.
			Write(Types.Information, GetFileNameWithoutExtension(filePath), message, callerMemberName, callerLineNumber);
		}
		
		/// <summary>
		/// Writes a warning to the log.
		/// </summary>
		/// <param name="tag">
		/// Any description which represents a certain topic, e.g. ClassName in orderto see where a log entry hails from.
		/// </param>
		/// <param name="message">
		/// Message
		/// </param>
		/// <param name="callerMemberName">
		/// Caller member name. This should be filled by the compiler (do not pass any value).
		/// </param>
		/// <param name="callerLineNumber">
		/// Caller line number. This should be filled by the compiler (do not pass any value).
		/// </param>
		public void Warn(string tag, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(Types.Warning, tag, message, callerMemberName, callerLineNumber);
		}

		public void Warn2(
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(Types.Warning, GetFileNameWithoutExtension(filePath), message, callerMemberName, callerLineNumber);
		}
		
		/// <summary>
		/// Writes an error to the log
		/// </summary>
		/// <param name="tag">
		/// Any description which represents a certain topic, e.g. ClassName in orderto see where a log entry hails from.
		/// </param>
		/// <param name="ex">
		/// Exception
		/// </param>
		/// <param name="message">
		/// Message
		/// </param>
		/// <param name="callerMemberName">
		/// Caller member name. This should be filled by the compiler (do not pass any value).
		/// </param>
		/// <param name="callerLineNumber">
		/// Caller line number. This should be filled by the compiler (do not pass any value).
		/// </param>
		public void Error(string tag, Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(Types.Error, tag, BuildErrorMessage(message, ex), callerMemberName, callerLineNumber, ex);
		}

		public void Error2(
			Exception ex,
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(Types.Error, GetFileNameWithoutExtension(filePath), BuildErrorMessage(message, ex), callerMemberName, callerLineNumber, ex);
		}

		/// <summary>
		/// Writes an error to the log
		/// </summary>
		/// <param name="description">
		/// Writes a log entry to the log.
		/// </param>
		public void Write(Func<string> description)
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(description, Types.Information);

		}

		/// <summary>
		/// Writes an error to the log
		/// </summary>
		/// <param name="description">
		/// Writes a log entry to the log.
		/// </param>
		/// <param name="exception">
		/// Exception
		/// </param>
		public void Write(Func<string> description, Exception exception)
		{
			if (!_output.Enabled)
			{
				return;
			}

			Write(description, exception, Types.Error);
		}

		/// <summary>
		/// ex must not be null because its Message is read unconditionally.
		/// </summary>
		private static string BuildErrorMessage(string message, Exception ex)
		{
			var errorMessage = "EXCEPTION: " + ex.Message;

			if (!string.IsNullOrWhiteSpace(message))
			{
				// For example, "Dial failed" with ex.Message "timeout" gives "Dial failed /
				// EXCEPTION: timeout". A blank message gives only "EXCEPTION: timeout".
				return $"{message} / {errorMessage}";
			}

			return errorMessage;
		}

		/// <summary>
		/// The logger type. 
		/// </summary>
		private enum Types
		{
			/// <summary>
			/// Informative logging
			/// </summary>
			Information = 0,
			/// <summary>
			/// Warning logging
			/// </summary>
			Warning = 1,
			/// <summary>
			/// Error logging
			/// </summary>
			Error = 2
		}
        
		// ======================= ILOGWITHLEVEL ============================

		public event Action Changed;

		/// <summary>
		/// Entries go to the shared collector under the softphone key, regardless of Enabled or
		/// _output.
		/// </summary>
		public void AddLogEntry(string logEntry)
		{
			LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.SoftPhone_Collection_Key, logEntry);
		}

		/// <summary>
		/// Gets logs from <see cref="LogEntriesCollector"/>
		/// </summary>
		/// <returns>logs</returns>
		public string GetLogEntries()
		{
			return LogEntriesCollector.Instance.GetLogEntries(LogEntriesCollector.SoftPhone_Collection_Key);
		}

		public void Clear()
		{
			// Not supported here. Wrappers that forward Clear or GetContent to this logger throw
			// as well.
			throw new NotSupportedException();
		}

		public string GetContent()
		{
			throw new NotSupportedException();
		}
		
		private void Write(Func<string> description, Types logLevel)
		{
			try
			{
				// description runs inside the try, so a throwing description or output is caught
				// here. logLevel.ToString() sends the member name, such as "Warning", so renaming
				// a Types member changes what the output receives.
				_output.Write(description(), logLevel.ToString());
			}
			catch (Exception exception)
			{
				// This is reported through the error path with ignoreLogException set, so a second
				// failure is swallowed and these private writes never throw to the caller.
				Write(Desc, exception, Types.Error, true);

				string Desc() => "Exception occured during logging";
			}
		}

		private void Write(Func<string> description, Exception exception, Types logLevel, bool ignoreLogException = false)
		{
			try
			{
				_output.Error(description(), exception, logLevel.ToString());
			}
			catch (Exception exception2)
			{
				// Retries once with the flag set. The nested call swallows its own failure, which
				// limits recursion to one level.
				if (!ignoreLogException)
				{
					Write(Desc, exception2, Types.Error, true);
				}
				string Desc() => "Exception occured during logging";
			}
		}

		private void Write(Types type, string tag, string message, string callerMemberName = "", int callerLineNumber = 0, Exception ex = null)
		{
			try
			{
				// Local time with milliseconds, such as 14:03:07.125. No date is included.
				string time = DateTime.Now.ToString("HH:mm:ss.fff");

				string operand;

				switch (type)
				{
					case Types.Warning:
						operand = "W";
						break;
					case Types.Information:
						operand = "I";
						break;
					// Error and any other value map to "E".
					default:
						operand = "E";
						break;
				}

				var output = $"{operand}{time}.{tag}.{callerMemberName}:{callerLineNumber} ({operand}): {message}";

				if (ex == null)
				{
					Write(() => output, type);

				}
				else
				{
					Write(() => output, ex, type);

				}
			}
			catch (Exception exception)
			{
				Write(Desc, exception, Types.Error, true);

				string Desc() => "Exception occured during logging";
			}
		}

		private string GetFileNameWithoutExtension(string filePath)
		{
			try
			{
				// Backslashes become '/' so that paths captured on Windows split correctly where
				// '/' is the only separator. For example, "C:\src\Dial.cs" gives "Dial".
				return Path.GetFileNameWithoutExtension(filePath.Replace('\\', '/'));
			}
			catch (Exception ex)
			{
				Write(Desc, ex, Types.Error, true);

				// A null filePath throws in Replace and ends up here, so the tag is logged as
				// null.
				return null;
				string Desc() => $"Exception occurred during GetFileNameWithoutExtension method for filePath {filePath}";
			}
		}
	}
}
