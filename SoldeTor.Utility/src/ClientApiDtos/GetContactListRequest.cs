/*
 * Empty request for the full contact list; it carries no parameters.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListRequest
    {
        public GetContactListRequest()
        {
        }
    }
}
