/*
 * Wraps a single boolean reply. The parameterless constructor sets it false, the other constructor
 * stores the given value, and the public setter allows later changes.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Chats
{
    public class ChatExistsResponse
    {
        #region Constructors and Destructor

        public ChatExistsResponse()
        {
            ChatExists = false;
        }

        public ChatExistsResponse(bool chatExists)
        {
            ChatExists = chatExists;
        }

        #endregion

        #region Public Properties

        public bool ChatExists { get; set; }

        #endregion
    }
}
