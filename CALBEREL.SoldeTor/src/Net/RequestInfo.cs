/*
 * Builds the cookies and raw cookie header strings attached to web requests: the application
 * build, the client credentials and the client identificator. Every value is read from settings
 * and version information on each access. Cookie objects are scoped to the path and host of Uri,
 * which is derived from the configured web app URL, so each getter parses that URL again.
 */
using System;
using System.Net;

using CALBEREL.SoldeTor.Settings;

using CALBEREL.SoldeTor.Environment;

using CALBEREL.SoldeTor.Base.ExtensionMethods;

namespace CALBEREL.SoldeTor.Net
{
    #region Class

    /// <summary>
    /// Request Information Class
    /// </summary>
    public static class RequestInfo
    {
        #region Public static properties

        /// <summary>
        /// Gets the application build cookie.
        /// </summary>
        public static Cookie ApplicationBuildCookie
        {
            get
            {
                // Path and domain come from Uri, so a cookie built while the URL setting cannot be
                // parsed is scoped to the fallback local host.
                return new Cookie(Base.Net.COOKIE_NAME_APPLICATIONBUILD, VersionInformation.Instance.Build.ToString(),
                    RequestInfo.Uri.AbsolutePath, RequestInfo.Uri.Host);
            }
        }

        /// <summary>
        /// Gets the application build cookie header.
        /// </summary>
        public static string ApplicationBuildCookieHeader
        {
            get
            {
                // The header form is just name=value, with no path or domain, for requests that
                // set the Cookie header text directly.
                return Base.Net.COOKIE_NAME_APPLICATIONBUILD + "=" + VersionInformation.Instance.Build;
            }
        }
        private static string ClientCredentials
        {
            get
            {
                // User name and password are joined with a newline and passed through
                // ConvertToBase64, so a single value carries both parts.
                return (Settings.Settings.WebAppCredentialUserName + "\n" + Settings.Settings.WebAppCredentialPassword).ConvertToBase64();
            }
        }

        /// <summary>
        /// Gets the client credentials cookie.
        /// </summary>
        public static Cookie ClientCredentialsCookie
        {
            get
            {
                // Uses the same encoded credential value as the header form, scoped like the other
                // cookies to the web app path and host.
                return new Cookie(Base.Net.COOKIE_NAME_CLIENTCREDENTIALS, RequestInfo.ClientCredentials,
                    RequestInfo.Uri.AbsolutePath, RequestInfo.Uri.Host);
            }
        }

        /// <summary>
        /// Gets the client credentials cookie header.
        /// </summary>
        public static string ClientCredentialsCookieHeader
        {
            get
            {
                return Base.Net.COOKIE_NAME_CLIENTCREDENTIALS + "=" + RequestInfo.ClientCredentials;
            }
        }
        private static string ClientIdentificator
        {
            get
            {
                return Settings.Settings.WebAppClientIdentificator;
            }
        }

        /// <summary>
        /// Gets the client identificator cookie.
        /// </summary>
        public static Cookie ClientIdentificatorCookie
        {
            get
            {
                return new Cookie(Base.Net.COOKIE_NAME_CLIENTIDENTIFICATOR, RequestInfo.ClientIdentificator,
                    RequestInfo.Uri.AbsolutePath, RequestInfo.Uri.Host);
            }
        }

        /// <summary>
        /// Gets the client identificator cookie header.
        /// </summary>
        public static string ClientIdentificatorCookieHeader
        {
            get
            {
                return Base.Net.COOKIE_NAME_CLIENTIDENTIFICATOR + "=" + RequestInfo.ClientIdentificator;
            }
        }
        /// <summary>
        /// Gets the URI to send requests to.
        /// </summary>
        public static Uri Uri
        {
            get
            {
                Uri webAppUri;

                // A trailing slash is appended when missing, so a setting ending in /app gives
                // /app/ as the AbsolutePath used for cookie paths. A URL that does not parse as
                // absolute falls back to a fixed localhost URI, so this getter never returns null.
                if (Uri.TryCreate(Settings.Settings.WebAppUrl.EndsWith("/") ? Settings.Settings.WebAppUrl : Settings.Settings.WebAppUrl + "/", UriKind.Absolute, out webAppUri))
                {
                    return webAppUri;
                }
                else
                {
                    return new Uri("http://localhost");
                }
            }
        }

        #endregion
    }

    #endregion
}
