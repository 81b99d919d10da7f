/*
 * Declares a device abstraction exposing one read-only Info string.
 */
namespace SoldeTor.Utility.Client
{
    public interface IMobileDevice
    {
        string Info { get; }
    }
}
