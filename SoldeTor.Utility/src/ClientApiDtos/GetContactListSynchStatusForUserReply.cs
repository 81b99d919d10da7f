/*
 * Reply giving a result value and a flag saying whether the list is synchronized.
 */
namespace SoldeTor.Utility.ClientApiDtos
{
    public class GetContactListSynchStatusForUserReply
    {
        public GetContactListSynchStatusForUserReply()
        {

        }

        public GetContactListSynchStatusForUserResult Result { get; set; }
        public bool Synchronized { get; set; }

    }
}
