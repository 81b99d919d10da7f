using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace CALBEREL.SoldeTor.Settings
{
    public static partial class Settings
    {
        #region Support for storing values in the device preferences

        /// <summary>
        /// The key defaults to the calling member's name. Values of type bool, int and string are
        /// kept; the default is returned while nothing is stored under the key.
        /// </summary>
        private static T GetValuePreferences<T>(T defaultValue, [CallerMemberName] String key = null)
        {
            if (key == null) { throw new NullReferenceException("key is null"); }

            if (!Preferences.ContainsKey(key)) { return defaultValue; }

            if (typeof(T) == typeof(Boolean)) { return (T)(Object)Preferences.Get(key, (Boolean)(Object)defaultValue); }
            if (typeof(T) == typeof(Int32)) { return (T)(Object)Preferences.Get(key, (Int32)(Object)defaultValue); }
            if (typeof(T) == typeof(String)) { return (T)(Object)Preferences.Get(key, (String)(Object)defaultValue); }

            throw new NotSupportedException($"Preferences of type {typeof(T).Name} are not supported");
        }

        /// <summary>
        /// Equal values cause no write and no event. The event fires after the value was written.
        /// </summary>
        private static void SetValuePreferences<T>(T valueNew, T valueOld, [CallerMemberName] String key = null)
        {
            if (Object.Equals(valueNew, valueOld)) { return; }

            switch (valueNew)
            {
                case Boolean value: Preferences.Set(key, value); break;
                case Int32 value: Preferences.Set(key, value); break;
                case String value: Preferences.Set(key, value); break;
                default: throw new NotSupportedException($"Preferences of type {typeof(T).Name} are not supported");
            }

            PropertyChanged?.Invoke(key);
        }

        #endregion
    }
}
