/*
 * Holds a fixed list of device names. IsBlacklisted does an exact, case-sensitive match, and a
 * null device returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    public static class TelecomConnectionServiceBlacklist
    {
        private static readonly string[] _devices = new[]
        {
            "OnePlus Nord"
        };

        public static IReadOnlyCollection<string> Devices => _devices;

        public static bool IsBlacklisted(string device)
        {
            return _devices.Contains(device);
        }
    }
}
