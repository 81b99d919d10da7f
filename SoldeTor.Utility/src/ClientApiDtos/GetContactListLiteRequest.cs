/*
 * Empty request: asking for the lite contact list takes no parameters.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListLiteRequest
    {
        public GetContactListLiteRequest()
        {
        }
    }
}
