/*
 * Decorates another ILogWithLevel. Every Info, Warn and Error call, in both the tag form and the
 * file-path form, is forwarded with its message passed through a prefix hook. Write, the log-entry
 * calls, GetContent and Clear pass straight through. Subclasses override OnBuildMessage to put
 * their own prefix inside the base one.
 */
using System;
using System.Runtime.CompilerServices;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Softphone.Core.Logging
{
	internal abstract class StateMachineLogger : ILogWithLevel
	{
		public event Action Changed;

		protected virtual void OnChanged()
		{
			Changed?.Invoke();
		}

		private readonly ILogWithLevel _logger;
		public StateMachineLogger(ILogWithLevel logger, [CallerFilePath] string filePath = "")
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			// Re-raises the inner logger's Changed as this logger's own, so subscribers of the
			// wrapper hear about inner changes.
			_logger.Changed += OnChanged;
		}

		private string BuildMessage(string source)
		{
			// A blank or whitespace message skips the prefix and is forwarded as null instead.
			if (!string.IsNullOrWhiteSpace(source))
			{
				return OnBuildMessage(source);
			}

			return null;
		}

		/// <summary>
		/// Overrides call the base, so StateMachine: stays outermost, e.g. the MonoState subclass
		/// yields StateMachine: MonoState: text.
		/// </summary>
		protected virtual string OnBuildMessage(string source)
		{
			return "StateMachine: " + source;
		}

		/// <summary>
		/// Lazy descriptions are forwarded unchanged and get no prefix.
		/// </summary>
		public void Write(Func<string> description) => _logger.Write(description);

		public void Write(Func<string> description, Exception exception) => _logger.Write(description, exception);

		public void Info(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0)
		{
			_logger.Info(tag, BuildMessage(message), callerMemberName, callerLineNumber);
		}

		public void Info2(
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			_logger.Info2(BuildMessage(message), callerMemberName, callerLineNumber, filePath);
		}

		public void Warn(string tag, string message = "", string callerMemberName = "", int callerLineNumber = 0)
		{
			_logger.Warn(tag, BuildMessage(message), callerMemberName, callerLineNumber);
		}

		public void Warn2(
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			_logger.Warn2(BuildMessage(message), callerMemberName, callerLineNumber, filePath);
		}

		public void Error(string tag, Exception ex, string message = "", string callerMemberName = "", int callerLineNumber = 0)
		{
			_logger.Error(tag, ex, BuildMessage(message), callerMemberName, callerLineNumber);
		}

		public void Error2(
			Exception ex,
			string message = "",
			string callerMemberName = "",
			int callerLineNumber = 0,
			string filePath = "")
		{
			_logger.Error2(ex, BuildMessage(message), callerMemberName, callerLineNumber, filePath);
		}

		// ====================== Internals =============================

		public string GetContent() => _logger.GetContent();

		// =========================== ILogger ================================

		public void AddLogEntry(string logEntry)
		{
			_logger.AddLogEntry(logEntry);
		}

		public string GetLogEntries()
		{
			return _logger.GetLogEntries();
		}

		/// <summary>
		/// Delegated as is; with a LogSoftphone inner logger, both this and GetContent throw
		/// NotSupportedException.
		/// </summary>
		public void Clear()
		{
			_logger.Clear();
		}
	}
}
