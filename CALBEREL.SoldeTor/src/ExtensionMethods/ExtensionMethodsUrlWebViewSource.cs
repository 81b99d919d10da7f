/*
 * Swaps the URL's tail after its last '&' or '?' for the current raw service version.
 */
using System;
using CALBEREL.SoldeTor.Environment;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.ExtensionMethods
{
    public static class ExtensionMethodsUrlWebViewSource
    {
        public static UrlWebViewSource WithCurrentServiceVersion(this UrlWebViewSource value)
        {
            int querySeparatorIndex = -1;

            // A null source, a blank URL or a URL without either separator is returned as is;
            // "p?a=1&v=9" becomes "p?a=1&" plus the version.
            if (string.IsNullOrWhiteSpace(value?.Url) || (querySeparatorIndex = value.Url.LastIndexOfAny(new[] { '&', '?' })) == -1)
            {
                return value;
            }

            return new UrlWebViewSource { Url = $"{value.Url.Substring(0, querySeparatorIndex + 1)}{VersionInformation.Instance.ServiceVersionRaw}" };
        }
    }
}
