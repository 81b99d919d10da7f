/*
 * Signature for handlers called when connectivity changes, receiving EventArgsConnectivityChanged.
 */
namespace CALBEREL.SoldeTor.Android.Net
{
    public delegate void EventHandlerConnectivityChanged(object sender, EventArgsConnectivityChanged e);
}
