/*
 * Copies a Bundle into a PersistableBundle, key by key. Only string, boolean, int, long and double
 * values are carried over; any other value type is dropped, so its key is missing from the result.
 */
using Android.OS;

namespace CALBEREL.SoldeTor.Android.PushNotifications
{
    internal static class PersistableBundleConverter
    {
        public static PersistableBundle ToPersistable(this global::Android.OS.Bundle bundle)
        {
           // A null bundle gives null rather than an empty PersistableBundle.
           if (bundle is null)
            return null;

            var result = new PersistableBundle();

            foreach (var key in bundle.KeySet())
            {
                Java.Lang.Object value = bundle.Get(key);

                Put(result, key, value);
            }

            return result;
        }

        /// <summary>
        /// Checks run in order from string to double. A value that matches no branch, such as a
        /// nested bundle, array or float, is skipped without any error.
        /// </summary>
        private static void Put(BaseBundle bundle, string key, Java.Lang.Object value)
        {
            if (value is Java.Lang.String)
            {
                bundle.PutString(key, (string)value);
            }
            else if (value is Java.Lang.Boolean)
            {
                bundle.PutBoolean(key, (bool)value);
            }
            else if (value is Java.Lang.Integer)
            {
                bundle.PutInt(key, (int)value);
            }
            else if (value is Java.Lang.Long)
            {
                bundle.PutLong(key, (long)value);
            }
            else if (value is Java.Lang.Double)
            {
                bundle.PutDouble(key, (double)value);
            }
        }
    }
}
