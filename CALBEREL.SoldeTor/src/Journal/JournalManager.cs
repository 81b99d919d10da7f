/*
 * Gives one shared manager that asks the server, through EventController, to mark all chat entries
 * or all fax and voice entries as not new or as read. Each method sends a named command without
 * arguments and returns at once; outcomes arrive only in callbacks, which log error results and
 * exceptions and report nothing to the caller.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;

namespace CALBEREL.SoldeTor.Journal
{
    public class JournalManager : IJournalManager
    {
        private static readonly IJournalManager instance;

        /// <summary>
        /// The static constructor creates the single instance, and the private constructor keeps
        /// other code from making more.
        /// </summary>
        static JournalManager()
        {
            instance = new JournalManager();
        }

        private JournalManager()
        {
        }

        public static IJournalManager Instance
        {
            get { return instance; }
        }

        public void SetAllChatEntriesToNotNew()
        {
            // The string is the command name; null sends no arguments.
            EventController.Instance.SendCommand("SetAllChatEntriesToNotNew", null, result =>
            {
                // Only Error results are logged; any other result type is ignored.
                if (result.ResultType == ResultTypes.Error)
                {
                    LogLogin.Instance.Write(() => $"JournalManager.SetAllChatEntriesToNotNew.ResultType.Error: {result.ResultMessage}");
                }
            },
            exception =>
            {
                // The exception callback logs with a fixed message and does not rethrow.
                LogLogin.Instance.Write(() => "JournalManager.SetAllChatEntriesToNotNew.Exception", exception);
            });
        }

        public void SetAllChatEntriesToRead()
        {
            EventController.Instance.SendCommand("SetAllChatEntriesToRead", null, result =>
            {
                if (result.ResultType == ResultTypes.Error)
                {
                    LogLogin.Instance.Write(() => $"JournalManager.SetAllChatEntriesToRead.ResultType.Error: {result.ResultMessage}");
                }
            },
            exception =>
            {
                LogLogin.Instance.Write(() => "JournalManager.SetAllChatEntriesToRead.Exception", exception);
            });
        }

        /// <summary>
        /// Same pattern as the chat methods, applied to fax and voice entries.
        /// </summary>
        public void SetAllFaxAndVoiceEntriesToNotNew()
        {
            EventController.Instance.SendCommand("SetAllFaxAndVoiceEntriesToNotNew", null, result =>
            {
                if (result.ResultType == ResultTypes.Error)
                {
                    LogLogin.Instance.Write(() => $"JournalManager.SetAllFaxAndVoiceEntriesToNotNew.ResultType.Error: {result.ResultMessage}");
                }
            },
            exception =>
            {
                LogLogin.Instance.Write(() => "JournalManager.SetAllFaxAndVoiceEntriesToNotNew.Exception", exception);
            });
        }

        /// <summary>
        /// Marks fax and voice entries as read, logging failures like the other three methods.
        /// </summary>
        public void SetAllFaxAndVoiceEntriesToRead()
        {
            EventController.Instance.SendCommand("SetAllFaxAndVoiceEntriesToRead", null, result =>
            {
                if (result.ResultType == ResultTypes.Error)
                {
                    LogLogin.Instance.Write(() => $"JournalManager.SetAllFaxAndVoiceEntriesToRead.ResultType.Error: {result.ResultMessage}");
                }
            },
            exception =>
            {
                LogLogin.Instance.Write(() => "JournalManager.SetAllFaxAndVoiceEntriesToRead.Exception", exception);
            });
        }
    }
}
