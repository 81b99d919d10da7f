using CALBEREL.SoldeTor.UI.Controls;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// Base of the consultation view models: what a chosen number is used for, a consultation
	/// call or the redirect of the selected call.
	/// </summary>
	public class ViewModelConsultationBase : ViewModelBase
	{
		public Relayers Relayer { get; set; }
	}
}
