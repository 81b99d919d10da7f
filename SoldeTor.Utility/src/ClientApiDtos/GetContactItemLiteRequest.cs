/*
 * Asks for one contact by guid string, with a flag for its photo.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactItemLiteRequest
    {
        public GetContactItemLiteRequest()
        {
        }
        public string ContactGuid { get; set; }
        public bool IncludePhoto { get; set; }
    }
}
