/*
 * Presence event carrying a user GUID string, a ulong subscription id and a PresenceItem; it does
 * not implement ICallEvent.
 */
namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    using SoldeTor.Utility.Server.Models;

    public class PresenceChangedEvent
    {
        public string UserGuid { get; set; }

        public ulong SubscriptionId { get; set; }

        public PresenceItem PresenceItem { get; set; }   // Always the new state
    }
}
