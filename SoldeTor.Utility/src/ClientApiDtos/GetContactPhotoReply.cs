/*
 * Reply with a result, an up-to-date flag, a has-photo flag and the photo as a string.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactPhotoReply
    {

        public GetContactPhotoReply()
        {
        }

        public GetContactPhotoResult Result { get; set; }

        public bool IsUpToDate { get; set; }
        public bool HasPhoto { get; set; }
        public string Photo { get; set; }
    }
}
