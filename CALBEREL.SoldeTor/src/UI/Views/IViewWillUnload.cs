/*
 * Hook a view implements for the step before it unloads.
 */
namespace CALBEREL.SoldeTor.UI.Views
{
    public interface IViewWillUnload
    {
        void OnWillUnload();
    }
}
