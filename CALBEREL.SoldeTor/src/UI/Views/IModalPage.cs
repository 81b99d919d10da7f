namespace CALBEREL.SoldeTor.UI.Views
{
    /// <summary>
    /// Marks a page that is shown modally inside its own NavigationPage (the softphone screens),
    /// where NavigationManager.IsModalView does not see it as modal.
    /// </summary>
    public interface IModalPage
    {
    }
}
