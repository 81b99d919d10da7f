/*
 * Adapts an ILog into a leveled, structured logger. Info, Warn and Error build one timestamped
 * line and pass it through the parent's Write overloads, using the exception overload only for
 * errors. Their "2" variants take the tag from the caller's source file name. The compiler fills
 * in the caller member, line and path through caller-info attributes. The ILog storage and event
 * members are not supported and throw.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CALBEREL.SoldeTor.Logging
{
    public class LogAdapterWithLevel : ILogWithLevel
    {
        /// <summary>
        /// Receives every formatted line; it is set once in the constructor and can never be null.
        /// </summary>
        private readonly ILog _parent;

        public LogAdapterWithLevel(ILog parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        public void Write(Func<string> description)
        {
            _parent.Write(description);
        }

        public void Write(Func<string> description, Exception exception)
        {
            _parent.Write(description, exception);
        }

        /***
         * Structured Log methods for ILogWithLevel
         ***/

        public void Info(string tag, string message = "", [CallerMemberName]string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write("I", tag, message, callerMemberName, callerLineNumber, null);
        }

        /// <summary>
        /// The tag is the caller's file name without folder or extension, so a call from a file
        /// named Sync.cs is tagged Sync.
        /// </summary>
        public void Info2(string message = "", [CallerMemberName]string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
        {
            Write("I", GetFileNameWithoutExtension(filePath), message, callerMemberName, callerLineNumber, null);
        }

        public void Warn(string tag, string message = "", [CallerMemberName]string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write("W", tag, message, callerMemberName, callerLineNumber, null);
        }

        public void Warn2(string message = "", [CallerMemberName]string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
        {
            Write("W", GetFileNameWithoutExtension(filePath), message, callerMemberName, callerLineNumber, null);
        }

        /// <summary>
        /// ex must not be null, because BuildErrorMessage reads its Message; it is also passed on
        /// so the parent receives the exception object itself.
        /// </summary>
        public void Error(string tag, Exception ex, string message = "", [CallerMemberName]string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            Write("E", tag, BuildErrorMessage(message, ex), callerMemberName, callerLineNumber, ex);
        }

        public void Error2(Exception ex, string message = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0, [CallerFilePath] string filePath = "")
        {
            Write("E", GetFileNameWithoutExtension(filePath), BuildErrorMessage(message, ex), callerMemberName, callerLineNumber, ex);
        }

        private void Write(string type, string tag, string message,
            string callerMemberName = "", int callerLineNumber = 0, Exception ex = null)
        {
            DateTime now = DateTime.Now;
            string time = now.ToString("HH:mm:ss.fff");

            string output = $"{time}.{tag}.{callerMemberName}:{callerLineNumber} ({type}): {message}";

            if (ex == null)
            {
                // Resolves to the public Write(Func<string>), which forwards to the parent; the
                // string is already built, so the lambda only returns it.
                Write(() => output);
            }
            else
            {
                Write(() => output, ex);
            }
        }

        private static string BuildErrorMessage(string message, Exception ex)
        {
            // Example: "Load failed" with exception message "timeout" gives "Load failed /
            // EXCEPTION: timeout"; a null, empty or whitespace message gives just "EXCEPTION:
            // timeout".
            string eMessage = "EXCEPTION: " + ex.Message;

            if (!string.IsNullOrWhiteSpace(message))
            {
                return message + " / " + eMessage;
            }
            else
            {
                return eMessage;
            }
        }

        /***
            * Implementing ILog
            */

        public string GetContent()
        {
            throw new NotSupportedException();
        }

        public void AddLogEntry(string logEntry)
        {
            throw new NotSupportedException();
        }

        public string GetLogEntries()
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public event Action Changed
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        private string GetFileNameWithoutExtension(string filePath)
        {
            try
            {
                // Backslashes become forward slashes first, so a Windows-style path such as
                // C:\src\Sync.cs still reduces to Sync on systems where only / separates folders.
                return Path.GetFileNameWithoutExtension(filePath.Replace('\\', '/'));
            }
            catch (Exception ex)
            {
                // The failure is logged with the raw path as the tag, and null is returned; the
                // interpolated line then shows an empty tag.
                string message = "Exception occured during GetFileNameWithoutExtension method for filePath " + filePath;
                Write("E", filePath, BuildErrorMessage(message, ex), "", 0, ex);
                return null;
            }
        }
    }
}
