/*
 * Splits a combined enum value into the defined values whose bits are all set in it, leaving out
 * MessageCode.NoError.
 */
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.SoldeTor.Localization
{
    public static class MessageCodeExtensions
    {
        public static IEnumerable<System.Enum> GetFlags(this System.Enum e) => System
        .Enum.GetValues(e.GetType())
        .Cast<System.Enum>()
        .Where(flag => (MessageCode)(object)flag != MessageCode.NoError && e.HasFlag(flag));
    }
}
