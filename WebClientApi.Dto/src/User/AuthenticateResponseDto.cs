/*
 * Authentication result with the user Guid, access and refresh tokens, and each token's expiry as
 * a long.
 */
using System;

namespace WebClientApi.Dto.User
{
    public class AuthenticateResponseDto
    {
        public Guid UserGuid { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public long RefreshTokenExpiresAt { get; set; }

        public long AccessTokenExpiresAt { get; set; }
    }
}
