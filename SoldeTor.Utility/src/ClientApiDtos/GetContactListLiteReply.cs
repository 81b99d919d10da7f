/*
 * Reply with a result, an array of ContactItemLite entries and a timestamp kept as a string.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListLiteReply
    {
        public GetContactListLiteReply()
        {
        }

        public GetContactListResult Result { get; set; }

        public ContactItemLite[] ContactList { get; set; }
        public string Timestamp { get; set; }

    }
}
