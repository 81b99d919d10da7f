/*
 * Communication lifecycle states; without explicit values Stopped is 0 and the default.
 */
namespace SoldeTor.Utility.Server
{
    public enum ServerCommunicationStatus
    {
        Stopped,
        Starting,
        Started,
        Error
    }
}
