/*
 * Holds a device's display title as a single settable property.
 */
namespace CALBEREL.SoldeTor.UI.Models
{
    public class AvailableDevice
    {
        public string Title
        {
            get;
            set;
        }
    }
}
