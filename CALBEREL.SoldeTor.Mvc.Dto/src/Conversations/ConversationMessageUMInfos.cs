/*
 * Holds six string values, each paired with a matching Description string. Every setter trims its
 * input and stores an empty string for null. The constructor assigns null to all twelve, so a new
 * instance holds only empty strings and no property ever returns null.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public class ConversationMessageUMInfos
    {
        #region Constructors and Destructor

        /// <summary>
        /// Both chained assignments pass null to every setter, because each assignment expression
        /// yields the null it received, so all twelve fields end up as empty strings.
        /// </summary>
        public ConversationMessageUMInfos()
        {
            Duration = Message = NumberOfPages = Resolution = SenderId = Subject = null;

            DurationDescription = MessageDescription = NumberOfPagesDescription = ResolutionDescription = SenderIdDescription = SubjectDescription = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This Duration is text and is separate from the TimeSpan Duration on the message classes.
        /// A fax message can carry both, and nothing keeps them in step.
        /// </summary>
        public string Duration
        {
            get { return duration; }
            set { duration = (value ?? string.Empty).Trim(); }
        }

        public string DurationDescription
        {
            get { return durationDescription; }
            set { durationDescription = (value ?? string.Empty).Trim(); }
        }

        public string Message
        {
            get { return message; }
            set { message = (value ?? string.Empty).Trim(); }
        }

        public string MessageDescription
        {
            get { return messageDescription; }
            set { messageDescription = (value ?? string.Empty).Trim(); }
        }

        /// <summary>
        /// NumberOfPages and Resolution are strings as well, so no parsing or range check takes
        /// place. For example, " 3 " is stored as "3", and "abc" is accepted as it is.
        /// </summary>
        public string NumberOfPages
        {
            get { return numberOfPages; }
            set { numberOfPages = (value ?? string.Empty).Trim(); }
        }

        public string NumberOfPagesDescription
        {
            get { return numberOfPagesDescription; }
            set { numberOfPagesDescription = (value ?? string.Empty).Trim(); }
        }

        public string Resolution
        {
            get { return resolution; }
            set { resolution = (value ?? string.Empty).Trim(); }
        }

        public string ResolutionDescription
        {
            get { return resolutionDescription; }
            set { resolutionDescription = (value ?? string.Empty).Trim(); }
        }

        public string SenderId
        {
            get { return senderId; }
            set { senderId = (value ?? string.Empty).Trim(); }
        }

        public string SenderIdDescription
        {
            get { return senderIdDescription; }
            set { senderIdDescription = (value ?? string.Empty).Trim(); }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = (value ?? string.Empty).Trim(); }
        }

        public string SubjectDescription
        {
            get { return subjectDescription; }
            set { subjectDescription = (value ?? string.Empty).Trim(); }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The backing fields are reached only through the trimming setters, which the constructor
        /// runs for each of them.
        /// </summary>
        private string duration;
        private string durationDescription;

        private string message;
        private string messageDescription;

        private string numberOfPages;
        private string numberOfPagesDescription;

        private string resolution;
        private string resolutionDescription;

        private string senderId;
        private string senderIdDescription;

        private string subject;
        private string subjectDescription;

        #endregion
    }
}
