namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// A consultation view model that its page tells when it appears and disappears.
	/// </summary>
	public interface IViewModelConsultPage
	{
		void OnAppearView();

		void OnDisappearView();
	}
}
