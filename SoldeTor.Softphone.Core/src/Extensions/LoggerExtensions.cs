/*
 * Wraps a synchronous or asynchronous action in log entries. An info line is written before the
 * action starts, then an info line with the elapsed time (and, for value-returning forms, the
 * formatted result) when it finishes, or an error line with the exception when it throws, after
 * which the exception is rethrown. Compiler attributes capture the caller's member, line and file,
 * which go to Info2/Error2 so each entry points at the call site rather than here. A helper also
 * formats a state-machine transition as text.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls;

namespace SoldeTor.Softphone.Core.Extensions
{
	public static class LoggerExtensions
	{
		/// <summary>
		/// Logs the start, times the action, then logs the elapsed time on success, or logs the
		/// exception and rethrows it.
		/// </summary>
		public static void RunAction(
			this ILogWithLevel logger,
			string name,
			Action action,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = "")
		{
			StartingMessage(logger, name, callerMemberName, callerLineNumber, filePath);
			var watch = Stopwatch.StartNew();

			try
			{
				action();

				// Stopping before the done message keeps the logging itself out of the reported
				// time.
				watch.Stop();

				DoneMessage(logger, name, callerMemberName, callerLineNumber, filePath, watch);
			}
			catch (Exception ex)
			{
				FailMessage(logger, name, callerMemberName, callerLineNumber, filePath, ex);

				// A bare throw keeps the original stack trace, so the caller still sees the
				// failure after it is logged.
				throw;
			}
			finally
			{
				// Runs on both paths; on the failure path this is what stops the watch, and
				// stopping twice has no further effect.
				watch.Stop();
			}
		}

		public static T RunAction<T>(
			this ILogWithLevel logger,
			string name,
			Func<T> action,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = "")
		{
			return RunAction(logger, name, action, arg => arg?.ToString() ?? "null", callerMemberName, callerLineNumber, filePath);
		}

		public static T RunAction<T>(
			this ILogWithLevel logger,
			string name,
			Func<T> action,
			Func<T, string> resultToString,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = "")
		{
			StartingMessage(logger, name, callerMemberName, callerLineNumber, filePath);
			var watch = Stopwatch.StartNew();

			try
			{
				var result = action();

				watch.Stop();

				// The formatter runs inside the try, so an exception thrown while formatting the
				// result is logged as a failure of the action and rethrown.
				DoneMessage(logger, name, callerMemberName, callerLineNumber, filePath, watch, () => resultToString(result));

				return result;
			}
			catch (Exception ex)
			{
				FailMessage(logger, name, callerMemberName, callerLineNumber, filePath, ex);

				throw;
			}
			finally
			{
				watch.Stop();
			}
		}

		/// <summary>
		/// Same steps as the synchronous form; because the await is inside the try, a fault of the
		/// returned task reaches the catch, not only an exception thrown while starting it.
		/// </summary>
		public static async Task RunActionAsync(
			this ILogWithLevel logger,
			string name,
			Func<Task> action,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = ""
			)
		{
			StartingMessage(logger, name, callerMemberName, callerLineNumber, filePath);
			var watch = Stopwatch.StartNew();

			try
			{
				await action();

				watch.Stop();

				DoneMessage(logger, name, callerMemberName, callerLineNumber, filePath, watch);
			}
			catch (Exception ex)
			{
				FailMessage(logger, name, callerMemberName, callerLineNumber, filePath, ex);

				throw;
			}
			finally
			{
				watch.Stop();
			}
		}

		/// <summary>
		/// Not async itself: it returns the task of the overload below with the null-aware default
		/// formatter.
		/// </summary>
		public static Task<T> RunActionAsync<T>(
			this ILogWithLevel logger,
			string name,
			Func<Task<T>> action,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = ""
			)
		{
			return RunActionAsync(logger, name, action, (arg => arg?.ToString() ?? "null"), callerMemberName, callerLineNumber, filePath);
		}

		public static async Task<T> RunActionAsync<T>(
			this ILogWithLevel logger,
			string name,
			Func<Task<T>> action,
			Func<T, string> resultToString,
			[CallerMemberName] string callerMemberName = "",
			[CallerLineNumber] int callerLineNumber = 0,
			[CallerFilePath] string filePath = ""
			)
		{
			StartingMessage(logger, name, callerMemberName, callerLineNumber, filePath);
			var watch = Stopwatch.StartNew();
			try
			{
				var result = await action();

				watch.Stop();

				DoneMessage(logger, name, callerMemberName, callerLineNumber, filePath, watch,
				   () => resultToString(result));

				return result;
			}
			catch (Exception ex)
			{
				FailMessage(logger, name, callerMemberName, callerLineNumber, filePath, ex);

				throw;
			}
			finally
			{
				watch.Stop();
			}
		}
		
		private static void StartingMessage(ILogWithLevel logger, string name, string callerMemberName, int callerLineNumber, string filePath)
		{
			logger.Info2($"Starting '{name}'", callerMemberName, callerLineNumber, filePath);
		}

		private static void FailMessage(ILogWithLevel logger, string name, string callerMemberName, int callerLineNumber, string filePath, Exception e)
		{
			logger.Error2(e, $"Action '{name}' failed", callerMemberName, callerLineNumber, filePath );
		}

		private static void DoneMessage(ILogWithLevel logger, string name, string callerMemberName, int callerLineNumber, string filePath, Stopwatch watch)
		{
			// The c format prints the TimeSpan as hours:minutes:seconds with a fraction, e.g. 1.25
			// seconds gives 00:00:01.2500000.
			logger.Info2($"Action '{name}' done in {watch.Elapsed:c}", callerMemberName, callerLineNumber, filePath);
		}

		private static void DoneMessage(ILogWithLevel logger, string name, string callerMemberName, int callerLineNumber, string filePath, Stopwatch watch, Func<string> resultToString)
		{
			logger.Info2($"Action '{name}' done in {watch.Elapsed:c} with result: {resultToString()}", callerMemberName, callerLineNumber, filePath);
		}

		internal static string TransitionToString<T>(ITransition<T> t) where T : Enum
		{
			// When the target state's name equals MultiState.Processing, only the last three
			// characters of the parameter are shown (12345 gives 345, and a parameter shorter than
			// three keeps its full text); otherwise the parameter is shown as is, and a null
			// parameter prints null.
			return $"transition to '{t.To}' (parameter: {(t.To?.ToString() == Engine.StateMachines.MultiCalls.MultiStates.MultiState.Processing.ToString() ? t.Parameter?.ToString().Substring(Math.Max(0, t.Parameter.ToString().Length - 3)) : t.Parameter ) ?? "null" })";
		}
	}
}
