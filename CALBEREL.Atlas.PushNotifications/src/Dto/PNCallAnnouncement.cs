/*
 * Holds the caller details of a call announcement and offers string helpers for announcement data.
 * One helper turns JSON into a PNCallAnnouncement, and another checks whether its Name holds a
 * real name. A third helper splits a delimited list of phone numbers. The text properties
 * normalize every value assigned to them, either by the constructor or by Newtonsoft.Json when it
 * fills the DataMember properties.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;


namespace CALBEREL.Atlas.PushNotifications.Dto
{
    [DataContract]
    public class PNCallAnnouncement
    {
        public PNCallAnnouncement(PushNotifications.Client.PNCallTypes callType, string company, string department, string firstName, string name)
        {
            CallType = callType;
            Company = company;
            Department = department;
            FirstName = firstName;
            Name = name;
        }

        [DataMember]
        public PushNotifications.Client.PNCallTypes CallType { get; private set; }

        /// <summary>
        /// Each text setter turns null into an empty string and trims whitespace, so an assigned
        /// Company, Department, FirstName or Name is never null.
        /// </summary>
        string company;
        [DataMember]
        public string Company
        {
            get { return company; }
            private set { company = (value ?? string.Empty).Trim(); }
        }

        string department;
        [DataMember]
        public string Department
        {
            get { return department; }
            private set { department = (value ?? string.Empty).Trim(); }
        }

        string firstName;
        [DataMember]
        public string FirstName
        {
            get { return firstName; }
            private set { firstName = (value ?? string.Empty).Trim(); }
        }

        string name;
        [DataMember]
        public string Name
        {
            get { return name; }
            private set { name = (value ?? string.Empty).Trim(); }
        }
    }


    public static class PNCallAnnouncementExtensionMethods
    {
        /// <summary>
        /// Any blank input, malformed JSON or other deserialization exception gives null, because
        /// the empty catch swallows the error.
        /// </summary>
        public static PNCallAnnouncement GetCallAnnouncement(this string callAnnouncementJson)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(callAnnouncementJson))
                    return JsonConvert.DeserializeObject<PNCallAnnouncement>(callAnnouncementJson);
            }
            catch { }

            return null;
        }


        /// <summary>
        /// Splits on comma, semicolon or newline, and any blank or unparseable entry becomes 0. The
        /// last entry is returned apart from the rest. For example, "111;222,333" gives ([111,
        /// 222], 333), and "12," gives ([12], 0).
        /// </summary>
        public static Tuple<long[], long> GetCallAnnouncementPhoneNumbers(this string callAnnouncementPhoneNumbers)
        {
            var callAnnouncementPhoneNumbersArray = new long[] { };

            if (!string.IsNullOrWhiteSpace(callAnnouncementPhoneNumbers))
                callAnnouncementPhoneNumbersArray = callAnnouncementPhoneNumbers.Split(',', ';', '\n').Select(p =>
                    {
                        if (!string.IsNullOrWhiteSpace(p))
                        {
                            long phoneNumber;
                            if (long.TryParse(p, out phoneNumber))
                                return phoneNumber;
                        }

                        return 0;
                    })
                    .ToArray();

            // With an empty array, Take(-1) yields nothing and LastOrDefault yields 0, so blank
            // input gives an empty array and 0.
            return new Tuple<long[], long>(callAnnouncementPhoneNumbersArray.Take(callAnnouncementPhoneNumbersArray.Length - 1).ToArray(), callAnnouncementPhoneNumbersArray.LastOrDefault());
        }


        /// <summary>
        /// Treats a name as unresolved when its digits alone parse as a long. "John" strips to ""
        /// and fails to parse, so it returns true. "Contact 42" strips to "42", so it returns
        /// false. A null announcement or a blank name returns false.
        /// </summary>
        public static bool IsResolved(this PNCallAnnouncement pnCallAnnouncement)
        {
            if (pnCallAnnouncement != null && !string.IsNullOrWhiteSpace(pnCallAnnouncement.Name))
            {
                long zUserOrContactIdPart;

                // More than 19 digits overflow long and fail to parse, so such a name counts as
                // resolved.
                return !long.TryParse(Regex.Replace(pnCallAnnouncement.Name, @"[^0-9]", ""), out zUserOrContactIdPart);
            }

            return false;
        }
    }
}
