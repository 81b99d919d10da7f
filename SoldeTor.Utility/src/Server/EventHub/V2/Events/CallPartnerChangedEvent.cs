using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    /// <summary>
    /// Pushed when the remote party of a call changes.
    /// </summary>
    public class CallPartnerChangedEvent : ICallEvent
    {
        public Guid CallId { get; set; }

        public string PartnerName { get; set; }     // Call partner, not this device

        public string PartnerNumber { get; set; }   // Call partner, not this device

        /// <summary>
        /// May be null when the server does not send it.
        /// </summary>
        public string ContactId { get; set; }  // Not part of garveNix webserver API. This ist new since 2.7.2
    }
}
