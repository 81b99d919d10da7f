/*
 * Asks for one contact's photo by guid, passing a hash value string alongside.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactPhotoRequest
    {
        public GetContactPhotoRequest()
        {
        }

        public string ContactGuid { get; set; }

        public string HashValue { get; set; }


    }
}
