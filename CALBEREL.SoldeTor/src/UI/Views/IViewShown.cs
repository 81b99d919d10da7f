/*
 * Hook a view implements to run code once it is shown.
 */
namespace CALBEREL.SoldeTor.UI.Views
{
    public interface IViewShown
    {
        void OnShown();
    }
}
