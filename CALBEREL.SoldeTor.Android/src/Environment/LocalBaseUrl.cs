/*
 * Prefixes the relative path with the Android asset-folder URL and appends a slash, so "web"
 * becomes that URL followed by "web/".
 */
using System;
using CALBEREL.SoldeTor.Environment;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class LocalBaseUrl : ILocalBaseUrl
    {
        public string Get(String relativePath)
        {
            return "file:///android_asset/" + relativePath + "/";
        }
    }
}
