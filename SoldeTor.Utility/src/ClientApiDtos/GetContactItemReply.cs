/*
 * Full-item counterpart of the lite reply: a result, one ContactItem and a photo string.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactItemReply
    {
        public GetContactItemReply()
        {
        }

        public GetContactItemResult Result { get; set; }
        public ContactItem ContactItem { get; set; }

        public string Photo { get; set; }

    }
}
