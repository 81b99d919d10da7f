/*
 * Refit contract for presence lookup and subscription; Refit generates the implementation, sending
 * each call as an HTTP request and deserialising the reply into the matching type.
 */
using Microsoft.Extensions.Logging;
using Refit;
using System.Net.Http;
using System.Threading.Tasks;
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.Server.API.V2
{
    [Headers("Authorization: Bearer")]
    public interface IPresenceRestService2
    {
        HttpClient Client { get; }
        /// <summary>
        /// Refit puts a GET's request object into the query string, while the POST below sends its
        /// request as the body.
        /// </summary>
        [Get("/getCurrentPresence")]
        Task<GetCurrentPresenceReply> GetCurrentPresence(GetCurrentPresenceRequest request);

        [Post("/subscribePresence")]
        Task<SubscribePresenceReply> SubscribePresence(SubscribePresenceRequest request);
        [Get("/unsubscribePresence")]
        Task<UnsubscribePresenceReply> UnsubscribePresence(UnsubscribePresenceRequest request);
    }
}
