/*
 * Declares the Refit contract for reading contacts as a lite list, a single lite item or a photo,
 * and every request carries the Bearer Authorization header declared on the interface.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.API
{
    [Headers("Authorization: Bearer")]
    public interface IContactRestService2
    {
        [Get("/getContactListLite")]
        Task<GetContactListLiteReply> GetContactsLite();

        /// <summary>
        /// As these are GETs, Refit sends the request object's public properties as query-string
        /// parameters.
        /// </summary>
        [Get("/getContactPhoto")]
        Task<GetContactPhotoReply> GetContactPhoto(GetContactPhotoRequest request);

        [Get("/getContactItemLite")]
        Task<GetContactItemLiteReply> GetContactItemLite(GetContactItemLiteRequest request);

        HttpClient Client { get; }
    }
}
