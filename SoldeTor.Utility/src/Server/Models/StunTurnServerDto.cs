/*
 * Describes one STUN/TURN server entry with value equality over every field and a shallow clone.
 */
using System;
using System.Linq;

namespace SoldeTor.Utility.Server.Models
{
    public class StunTurnServerDto : IEquatable<StunTurnServerDto>, ICloneable
    {
        public StunTurnServerType ServerType { get; set; }
        public string ServerName { get; set; }
        public string[] Urls { get; set; }
        public string UserName { get; set; }
        public string Credential { get; set; }
        public string Ident { get; set; }
        public string Secret { get; set; }
        public string Channel { get; set; }

        public bool Equals(StunTurnServerDto other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (!ServerType.Equals(other.ServerType))
            {
                return false;
            }

            if (!string.Equals(ServerName, other.ServerName))
            {
                return false;
            }

            // A null Urls compares as an empty array, so null and new string[0] are equal, but
            // SequenceEqual is order-sensitive, so {a,b} differs from {b,a}; string comparisons
            // are ordinal and case-sensitive.
            return (Urls ?? EmptyStrings).SequenceEqual(other.Urls ?? EmptyStrings) &&
                string.Equals(UserName, other.UserName) &&
                string.Equals(Credential, other.Credential) &&
                string.Equals(Ident, other.Ident) &&
                string.Equals(Secret, other.Secret) &&
                string.Equals(Channel, other.Channel);
        }

        public override bool Equals(object obj) => Equals(obj as StunTurnServerDto);
        /// <summary>
        /// Hashes only ServerType, which keeps the hash consistent with Equals, because equal
        /// entries always share a type; entries of the same type all share one hash bucket.
        /// </summary>
        public override int GetHashCode() => ServerType.GetHashCode();

        /// <summary>
        /// MemberwiseClone copies the fields shallowly, so the clone and the original share the
        /// same Urls array, and changing an element changes both.
        /// </summary>
        public StunTurnServerDto Clone() => (StunTurnServerDto)MemberwiseClone();
        object ICloneable.Clone() => Clone();

        private static readonly string[] EmptyStrings = new string[0];
    }
}
