/*
 * Test request with a contact count, a field length, and a flag named FillHalfContent.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class TestGetContactListRequest
    {
        public TestGetContactListRequest()
        {
        }

        public int NumberOfContacts { get; set; }
        public int FieldLength { get; set; }
        public bool FillHalfContent { get; set; }
    }
}
