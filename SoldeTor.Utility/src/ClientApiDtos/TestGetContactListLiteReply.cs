/*
 * Test reply with a result and a ContactItemLite array, but no timestamp field.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class TestGetContactListLiteReply
    {
        public TestGetContactListLiteReply()
        {
        }

        public GetContactListResult Result { get; set; }

        public ContactItemLite[] ContactList { get; set; }

    }
}
