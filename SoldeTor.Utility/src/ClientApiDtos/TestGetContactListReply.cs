/*
 * Test reply with a result and a full ContactItem array, without a timestamp.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class TestGetContactListReply
    {
        public TestGetContactListReply()
        {
        }

        public GetContactListResult Result { get; set; }

        public ContactItem[] ContactList { get; set; }

    }
}
