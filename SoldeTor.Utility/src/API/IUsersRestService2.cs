/*
 * Declares the Refit contract for user authentication: signing in a mobile client, fetching the
 * session Guid and exchanging a refresh token for new TokenData. Unlike the contact, health and
 * telephony services, it declares no Authorization header on the interface. The aliases pin each
 * DTO to one namespace.
 */
using Refit;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using GetUserDataReply = SoldeTor.Utility.ClientApiDtos.GetUserDataReply;
using TokenData = SoldeTor.Utility.ClientApiDtos.TokenData;
using AuthenticateMobileClientRequest = SoldeTor.Utility.Server.ClientApiDtos.AuthenticateMobileClientRequest;
using RefreshTokenRequest = SoldeTor.Utility.Server.ClientApiDtos.RefreshTokenRequest;

namespace SoldeTor.Utility.API
{
    public interface IUsersRestService2
    {
        [Post("/authenticateMobileClient")]
        Task<GetUserDataReply> AuthenticateMobileClient([Body] AuthenticateMobileClientRequest request);

        [Get("/getSessionGuid")]
        Task<Guid> GetSessionGuid();

        [Post("/refreshToken")]
        Task<TokenData> RefreshToken([Body] RefreshTokenRequest model);

        HttpClient Client { get; }
    }
}
