/*
 * Two message directions: In is 0, which is also the default value, and Out is 1.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public enum ConversationMessageDirections
    {
        In,

        Out
    }
}
