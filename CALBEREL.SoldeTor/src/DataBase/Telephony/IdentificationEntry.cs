/*
 * Defines a SQLite row describing the party behind a phone number, keyed by that number. An
 * extension method decides whether the entry holds a real name instead of a number.
 */
using CALBEREL.Atlas.PushNotifications.Client;
using System;
using System.Text.RegularExpressions;

using SQLite;

namespace CALBEREL.SoldeTor.DataBase.Telephony
{
    public class IdentificationEntry
    {
        #region Set/Get
        [PrimaryKey]
        public long PhoneNumber { get; set; }
        public long PhoneNumberPartner { get; set; }

        public PNCallTypes CallType { get; set; }

        public string Company { get; set; }
        public string Department { get; set; }
        public string FirstName { get; set; }
        public string Name { get; set; }

        public DateTime TimeStamp { get; set; }
        public long TimeStampServer { get; set; }
        #endregion
    }

    public static class IdentificationEntryExtensionMethods
    {
        public static bool IsResolved(this IdentificationEntry identificationEntry)
        {
            if (identificationEntry != null)
            {
                long num = 0;
                // Removes every non-digit from Name and counts the entry as resolved only when the
                // rest does not parse as a long. For example, "+41 44 123" becomes 4144123, which
                // parses, so the result is false. A name without digits gives true. Name must not
                // be null, because Regex.Replace throws on null input.
                return !long.TryParse(Regex.Replace(identificationEntry.Name, "[^0-9]", string.Empty), out num);
            }

            // A null entry counts as unresolved.
            return false;
        }
    }
}
