/*
 * Kinds of change to a call list. CallRemoved and Delete are aliases of Removed, and Add is an
 * alias of CallAdded.
 */
namespace SoldeTor.Softphone.Core.Engine
{
    public enum CallChangeActionType
    {
        Removed,
        CallAdded,
        CallUpdated,
        Duplicate,
        EarlyCallAdded,
        EarlyCallUpdated,
        None,
        CallRemoved = Removed,
        Add = CallAdded,
        Delete = Removed
    }
}
