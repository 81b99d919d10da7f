/*
 * Asks for one full contact item by guid string, optionally with photo.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactItemRequest
    {
        public GetContactItemRequest()
        {
        }
        public string ContactGuid { get; set; }
        public bool IncludePhoto { get; set; }

    }
}
