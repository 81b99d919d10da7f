/*
 * Connection that always takes the ICE controlling role: it forces a maximal tie-breaker at
 * construction and reasserts the controlling role each time a remote description is applied, both
 * through private IceLink members set by reflection.
 */
using System;
using System.Threading.Tasks;
using FM.IceLink;
using CALBEREL.SoldeTor.Softphone2;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// CALBERELConnectionControlling
    /// </summary>
    public class CALBERELConnectionControlling : CALBERELConnection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="streams"></param>
        public CALBERELConnectionControlling(Stream[] streams)
            :base(streams)
        {
            SetUnbeatableTieBreaker();
        }

        /// <summary>
        /// set remote
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public override async Task<SessionDescription> SetRemoteDescriptionAsync(SessionDescription description)
        {
            var setRemoteDescription = this.SetRemoteDescription(description);
            // The role is forced after the description call has started and before its result is
            // awaited, replacing whatever role the connection held at that point.
            SetIceRole(IceRole.Controlling);
            return await setRemoteDescription.ToTask().ConfigureAwait(false);
        }

        private void SetIceRole(IceRole role)
        {
            // GetProperty finds the property, and the non-public flags let SetValue use its
            // non-public setter; a missing property throws here rather than returning quietly.
            typeof(Connection).GetProperty("IceRole").DeclaringType
                .GetProperty("IceRole")
                .SetValue(this, role,
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                    null, null, null);
        }

        /// <summary>
        /// Int64.MaxValue is the largest value the field can hold, so a role conflict settled by
        /// the larger tie-breaker cannot be lost to a larger peer value. A missing field throws.
        /// </summary>
        private void SetUnbeatableTieBreaker()
        {
            typeof(Connection)
                .GetField("_IceTieBreaker",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(this, Int64.MaxValue);
        }
    }
}
