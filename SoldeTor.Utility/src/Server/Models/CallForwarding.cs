/*
 * Property bag for one call forwarding entry: its type, a number, the number's type and display
 * form, an active flag and a special display name.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class CallForwarding
    {
        public CallForwardingType Type { get; set; }
        public string CallNumberToDisplay { get; set; }
        public string CallNumber { get; set; }
        public CallForwardingNumberType CallNumberType { get; set; }
        public bool IsActive { get; set; }
        public string SpecialDisplayName { get; set; }
    }
}
