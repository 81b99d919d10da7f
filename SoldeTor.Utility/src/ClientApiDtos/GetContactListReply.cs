/*
 * Reply with a result, an array of full ContactItem entries and a string timestamp.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListReply
    {
        public GetContactListReply()
        {
        }

        public GetContactListResult Result { get; set; }

        public ContactItem[] ContactList { get; set; }
        public string Timestamp { get; set; }

    }
}
