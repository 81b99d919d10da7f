/*
 * Wraps a single session id string, which is null after the parameterless constructor. Unlike the
 * contact types, the setter stores the value as given, without trimming and without replacing
 * null.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Chats
{
    public class ChatSessionIdResponse
    {
        #region Constructors and Destructor

        public ChatSessionIdResponse()
        {
            ChatSessionId = null;
        }

        public ChatSessionIdResponse(string chatSessionId)
        {
            ChatSessionId = chatSessionId;
        }

        #endregion

        #region Public Properties

        public string ChatSessionId { get; set; }

        #endregion
    }
}
