/*
 * Connection subclass that adds an awaitable form of SetRemoteDescription and a way to change the
 * keep-alive timeout of ICE candidate pairs already in the valid lists. The keep-alive change
 * reaches private IceLink members by name through reflection, walking the connection's core
 * transports, each one's ICE transport, its valid list and the candidate pair values. When a link
 * in that chain is absent, the method returns without setting anything further.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using FM.IceLink;
using CALBEREL.SoldeTor.Softphone2;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    /// <summary>
    /// CALBERELConnection
    /// </summary>
    public class CALBERELConnection : Connection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="streams"></param>
        public CALBERELConnection(Stream[] streams)
            : base(streams)
        {

        }

        /// <summary>
        /// set remote description
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual async Task<SessionDescription> SetRemoteDescriptionAsync(SessionDescription description)
        {
            // Converts the library's promise into a Task; ConfigureAwait(false) lets the
            // continuation run without the caller's synchronization context.
            return await base.SetRemoteDescription(description).ToTask().ConfigureAwait(false);
        }

        public void SetKeepAliveInterval(int interval)
        {
            // Both visibilities are searched so each lookup works whatever access modifier the
            // member has.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            // The field lookup uses the declaring Connection type, so the chain stops quietly if the field
            // cannot be found.
            var PrimaryCoreTransports = (typeof(Connection)
                .GetField("_PrimaryCoreTransports", flags)
                ?.GetValue(this) as ICollection);

            if (PrimaryCoreTransports == null)
            {
                return;
            }

            // Only pairs present at call time are changed; pairs validated later are not touched
            // by this call.
            foreach (object coreTransport in PrimaryCoreTransports)
            {
                var iceTransport = coreTransport.GetType()
                    .GetProperty("IceTransport", flags);

                var iceTransportValue = iceTransport?.GetValue(coreTransport);

                // The field is looked up on the property's declared type, not on the runtime type
                // of its value, so a member declared only on a subclass is not found.
                var validListField = iceTransport?.PropertyType
                    .GetField("_ValidList", flags);

                var validList = validListField?.GetValue(iceTransportValue);

                var candidatePairsField = validListField?.FieldType
                    .GetField("_CandidatePairs", flags);

                var candidatePairs = candidatePairsField?.GetValue(validList);

                var valuesProperty = candidatePairsField?.FieldType
                    .GetProperty("Values", flags);

                var valuesCollection = valuesProperty?.GetValue(candidatePairs) as ICollection;

                // A transport without a readable pair collection ends the method, so transports
                // after it are not visited.
                if (valuesCollection == null)
                {
                    return;
                }

                foreach (var candidatePair in valuesCollection)
                {
                    var keepAliveTimeout = candidatePair?.GetType().GetProperty("KeepAliveTimeout", flags);

                    if (keepAliveTimeout == null)
                    {
                        continue;
                    }

                    // The interval is written as given, with no unit conversion or range check.
                    keepAliveTimeout.SetValue(candidatePair, interval);
                }
            }

        }
    }
}
