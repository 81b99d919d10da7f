namespace SoldeTor.Utility.Server.Models
{
    /// <summary>
    /// Presence of one user as pushed by the server or returned on subscription.
    /// </summary>
    public class PresenceItem
    {
        // PresenceState
        public PresenceState State { get; set; }

        // Info
        public string Info { get; set; }

        // ISO 8601 duration string with the time elapsed since the state change.
        // https://de.wikipedia.org/wiki/ISO_8601#Zeitdauer
        // null if presence state was not changed since subscription
        public string Period { get; set; }

        // Display text
        public string Notice { get; set; }
    }
}
