/*
 * Test request giving the number of contacts and a field length, both plain ints.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class TestGetContactListLiteRequest
    {
        public TestGetContactListLiteRequest()
        {
        }

        public int NumberOfContacts { get; set; }
        public int FieldLength { get; set; }
    }
}
