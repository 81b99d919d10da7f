/*
 * Sync-status request whose only field is a timestamp held as a string.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListSynchStatusForUserRequest
    {
        public GetContactListSynchStatusForUserRequest()
        {
        }

        public string Timestamp { get; set; }

    }
}
