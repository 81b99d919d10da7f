/*
 * Reply carrying a result, one ContactItemLite and a photo string; all properties start unset.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactItemLiteReply
    {
        public GetContactItemLiteReply()
        {
        }

        public GetContactItemLiteResult Result { get; set; }
        public ContactItemLite ContactItem { get; set; }

        public string Photo { get; set; }
    }
}
