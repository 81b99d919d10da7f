/*
 * Push data for incoming call signalling: the caller's names, number and call id.
 */
using System;
using SoldeTor.Utility.Server.EventHub.V2.Events;

namespace SoldeTor.Softphone.Core.Engine.SoftphoneDtos
{
    public class CallSignallingPushDto : ICallEvent
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// A null name joins as empty, so a missing LastName leaves a trailing space.
        /// </summary>
        public string CallPartnerDisplayName => FirstName + " " + LastName;
        public string CallerNumber { get; set; }

        public Guid CallId { get; set; }
    }
}
