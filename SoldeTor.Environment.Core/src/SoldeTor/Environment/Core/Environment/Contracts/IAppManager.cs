/*
 * Declares a single query for whether the app is in the foreground.
 */
namespace SoldeTor.Environment.Core.Environment.Contracts
{
    public interface IAppManager
    {
        bool IsInForeground();
    }
}
