using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// View model of the connect screen: shows the stored server URL and credentials while the app
	/// signs in with them.
	/// </summary>
	public class ViewModelConnect : ViewModelConnectBase
	{
		#region Properties
		public string WebAppCredentialPassword => Settings.Settings.WebAppCredentialPassword;

		public string WebAppCredentialUserName => Settings.Settings.WebAppCredentialUserName;

		public string WebAppUrl => Settings.Settings.WebAppUrl;
		#endregion

		#region Methods
		/// <summary>
		/// Re-reads the stored settings, which the login view may have changed, into the bindings.
		/// </summary>
		public void Update()
		{
			RaisePropertyChanged(nameof(WebAppUrl));
			RaisePropertyChanged(nameof(WebAppCredentialUserName));
			RaisePropertyChanged(nameof(WebAppCredentialPassword));
		}
		#endregion
	}
}
