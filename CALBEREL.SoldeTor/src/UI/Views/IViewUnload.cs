/*
 * Hook a view implements to run code when it unloads.
 */
namespace CALBEREL.SoldeTor.UI.Views
{
    public interface IViewUnload
    {
        void OnUnload();
    }
}
