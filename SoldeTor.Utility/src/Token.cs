/*
 * Holds an access/refresh token pair with UTC expiry times and answers whether each is usable or
 * due for renewal. It is serialized via DataContract and ISerializable under the same four names.
 * ToString yields the bare access token.
 */
using System;
using System.Runtime.Serialization;


namespace SoldeTor.Utility
{
    [DataContract]
    public class Token : ISerializable
    {
        /// <summary>
        /// Fallback lifetimes used by RenewToken when no expiry is given: 2 hours for access, 72
        /// hours for refresh.
        /// </summary>
        const int DEFAULT_ACCESS_TOKEN_VALIDITY_DURATION = 2;  // in hours
        const int DEFAULT_REFRESH_TOKEN_VALIDITY_DURATION = 72;
        /// <summary>
        /// Renewal is recommended once fewer than this many minutes remain.
        /// </summary>
        const int LEFT_MINUTE_TO_RENEW = 5;

        [DataMember(Name = "AccessToken")]
        string _accessToken;
        [DataMember(Name = "RefreshToken")]
        string _refreshToken;
        [DataMember(Name = "AccessTokenValidTo")]
        DateTime _accessTokenValidTo;
        [DataMember(Name = "RefreshTokenValidTo")]
        DateTime _refreshTokenValidTo;

        public static Token CreateEmpty() => new Token();

        public Token()
        {
            // An empty token has MinValue expiries and empty strings, so both validity checks
            // return false.
            _accessTokenValidTo = _refreshTokenValidTo = DateTime.MinValue;
            _accessToken = _refreshToken = string.Empty;
        }

        public Token(string accessToken, string refreshToken = "",
                DateTime? accessTokenValidTo = null,  DateTime? refreshTokenValidTo = null)
        {
            // Omitted expiries are computed from the current UTC time, exactly as in a renewal.
            RenewToken(accessToken, refreshToken, accessTokenValidTo, refreshTokenValidTo);
        }

        public string RefreshToken => _refreshToken;

        public string AccessToken => _accessToken;

        public DateTime AccessTokenValidTo => _accessTokenValidTo;

        public DateTime RefreshTokenValidTo => _refreshTokenValidTo;

        public void RenewToken(string accessToken, string refreshToken = "",
            DateTime? accessTokenValidTo = null, DateTime? refreshTokenValidTo = null)
        {
            _accessToken = accessToken;
            _refreshToken = refreshToken;
            // Renewing at 10:00 UTC without expiries sets access to expire at 12:00 UTC and
            // refresh 72 hours after 10:00.
            _accessTokenValidTo = accessTokenValidTo ?? DateTime.UtcNow.AddHours(DEFAULT_ACCESS_TOKEN_VALIDITY_DURATION);
            _refreshTokenValidTo = refreshTokenValidTo ?? DateTime.UtcNow.AddHours(DEFAULT_REFRESH_TOKEN_VALIDITY_DURATION);
        }

        /// <summary>
        /// With an expiry of 12:00 and a time of 11:56, 11:56 plus 5 minutes is 12:01, which is
        /// past 12:00, so renewal is recommended.
        /// </summary>
        public bool RecommendedToRenew => !IsAccessTokenValid || _accessTokenValidTo < DateTime.UtcNow + TimeSpan.FromMinutes(LEFT_MINUTE_TO_RENEW);

        /// <summary>
        /// The expiry instant itself still counts as valid.
        /// </summary>
        public bool IsAccessTokenValid => !string.IsNullOrEmpty(_accessToken) && _accessTokenValidTo >= DateTime.UtcNow;

        /// <summary>
        /// A refresh token is reported invalid whenever the access token is empty, even if the
        /// refresh string and expiry are fine.
        /// </summary>
        public bool IsRefreshTokenValid => !string.IsNullOrEmpty(_accessToken) && !string.IsNullOrEmpty(_refreshToken)
                                            && _refreshTokenValidTo >= DateTime.UtcNow;

        public override string ToString()  // backward current access token
        {
            // This can return an empty string or null if an empty or null access token was passed
            // in.
            return _accessToken;
        }

        #region save handling if needed one day
        /* https://docs.microsoft.com/en-us/dotnet/standard/serialization/binary-serialization */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These names match the DataMember names, so both serialization paths use the same
            // keys.
            info.AddValue("AccessToken", AccessToken);
            info.AddValue("RefreshToken", RefreshToken);
            info.AddValue("AccessTokenValidTo", AccessTokenValidTo);
            info.AddValue("RefreshTokenValidTo", RefreshTokenValidTo);
        }
        #endregion
    }
}
