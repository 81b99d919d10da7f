/*
 * Maps a value of one enum type onto another enum type by matching its member name.
 */
using System;

namespace WebClientApi.Dto
{
    public static class EnumHelper
    {
        public static TU Convert<T, TU>(T value, TU defaultValue)
            where T : Enum
            where TU : struct, Enum
        {            
            // Parsing is case-sensitive, and a name with no match returns the default.
            if (!Enum.TryParse(value.ToString(), out TU convertedValue))
            {
                return defaultValue;
            }

            return convertedValue;
        }
    }
}
