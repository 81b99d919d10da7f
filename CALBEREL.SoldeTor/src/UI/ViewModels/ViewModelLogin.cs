/*
 * Backs the login screen. It holds the web app URL, user name and password being edited, and takes
 * their starting values from stored settings unless this is the first start. It also works out
 * whether the login button may be enabled. Changes to the URL and user name re-raise the button
 * state, while credential validity is read and written straight through settings.
 * SaveSecureSettings stores the URL and passes the credentials to the server communication
 * manager. The ConfigureLayout overrides set per-device paddings and field sizes, and
 * CenterVertically can later replace the top padding to centre the work area.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using SoldeTor.Utility.Server;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	public class ViewModelLogin : ViewModelConnectBase
	{
		#region Members
		private string _WebAppCredentialPassword;
		private string _WebAppCredentialUserName;
		private string _WebAppUrl;
		#endregion

		#region Constructors
		public ViewModelLogin() : base()
		{
			TapGestureCommand = new Command((commandParameter) => this.OnTapGestureCommand(commandParameter));

			// On first start the fields begin empty instead of taking whatever the settings hold.
			if (Settings.Settings.IsFirstStart)
			{
				_WebAppCredentialPassword = string.Empty;
				_WebAppCredentialUserName = string.Empty;
				_WebAppUrl = string.Empty;
			}
			else
			{
				_WebAppCredentialPassword = Settings.Settings.WebAppCredentialPassword;
				_WebAppCredentialUserName = Settings.Settings.WebAppCredentialUserName;
				_WebAppUrl = Settings.Settings.WebAppUrl;
			}
		}
		#endregion

		#region Properties
		public bool ButtonLoginEnabled
		{
			get
			{
				bool validUrl = Uri.TryCreate(WebAppUrl, UriKind.Absolute, out Uri _);

				return !string.IsNullOrWhiteSpace(WebAppCredentialUserName) && !string.IsNullOrWhiteSpace(WebAppUrl) && validUrl;
			}
		}

		public string WebAppCredentialPassword
		{
			get => _WebAppCredentialPassword;
			// No button notification is raised here, since ButtonLoginEnabled ignores the
			// password.
			set => Set(ref _WebAppCredentialPassword, value);
		}

		public string WebAppCredentialUserName
		{
			get => _WebAppCredentialUserName;
			set
			{
				Set(ref _WebAppCredentialUserName, value);

				RaisePropertyChanged("ButtonLoginEnabled");
			}
		}

		public bool WebAppCredentialValid
		{
			get => Settings.Settings.WebAppCredentialValid;
			set
			{
				// There is no backing field: settings hold the value, and an unchanged value
				// neither writes nor notifies.
				if (value.Equals(Settings.Settings.WebAppCredentialValid))
					return;

				Settings.Settings.WebAppCredentialValid = value;

				RaisePropertyChanged("WebAppCredentialValid");
			}
		}

		public string WebAppUrl
		{
			get => _WebAppUrl;
			set
			{
				// Any assignment, even of the same value, clears the first-start flag, so the next
				// construction loads stored values.
				Settings.Settings.IsFirstStart = false;

				if (!value.Equals(_WebAppUrl))
				{
					_WebAppUrl = value;

					RaisePropertyChanged("WebAppUrl");
					RaisePropertyChanged("ButtonLoginEnabled");
				}
			}
		}

		public ICommand TapGestureCommand { get; private set; }
		#endregion

		#region Methods
		private void OnTapGestureCommand(object commandParameter)
		{
			MessagingCenter.Send(this, (string)commandParameter);
		}

		internal async Task SaveSecureSettings()
		{
			// The URL save is awaited before the credentials are handed over. Both use the backing
			// fields, so they carry the current edits.
			await Settings.Settings.SetWebAppUrl(_WebAppUrl);
			ServerCommunicationManagement.Instance.ChangeUserCredential(this._WebAppCredentialUserName, this._WebAppCredentialPassword);
		}

		protected override void ConfigureLayoutIPhone5()
		{
			base.ConfigureLayoutIPhone5();

			int correction = 93;

			// When the system version check passes, the top offset drops by 20, so 93 becomes 73.
			// Only this device variant also applies the base layout first.
			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 20;

			WorkAreaPadding = new Thickness(1, correction, 1, 0);
			LogoPadding = new Thickness(4, 15, 4, 0);

			FieldHeight = 34;			
		}

		protected override void ConfigureLayoutIPhone6()
		{
			int correction = 142;

			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 20;

			WorkAreaPadding = new Thickness(1, correction, 1, 0);
			LogoPadding = new Thickness(32, 15, 32, 0);

			FieldHeight = 35;
			InterFieldSpacing = 4;
		}

		protected override void ConfigureLayoutIPhone6Plus()
		{
			int correction = 177;

			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 20;

			WorkAreaPadding = new Thickness(5, correction, 5, 0);
			LogoPadding = new Thickness(47, 15, 47, 0);
		}

		protected override void ConfigureLayoutIPhoneX()
		{
			int correction = 210;

			// The X-class variants subtract 44 instead, so 210 becomes 166.
			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 44;

			WorkAreaPadding = new Thickness(1, correction, 1, 0);
			LogoPadding = new Thickness(32, 15, 32, 0);
		}

		protected override void ConfigureLayoutIPhoneXSMax()
		{
			int correction = 252;

			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 44;

			WorkAreaPadding = new Thickness(5, correction, 5, 0);
			LogoPadding = new Thickness(47, 15, 47, 0);
		}

		protected override void ConfigureLayoutIPhone11()
		{
			int correction = 252;

			if (Environment.Device.Instance.CheckSystemVersion(11, 0)) correction -= 44;

			WorkAreaPadding = new Thickness(5, correction, 5, 0);
			LogoPadding = new Thickness(47, 15, 47, 0);
		}

		public void CenterVertically()
		{
			WorkAreaPositioning = LayoutOptions.Center;
			// Only the top padding is set to zero; left, right and bottom keep the device-specific
			// values set earlier.
			WorkAreaPadding = new Thickness(WorkAreaPadding.Left, 0, WorkAreaPadding.Right, WorkAreaPadding.Bottom);

			// Both layout notifications are raised on the main thread so bound views update from
			// the UI context.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				RaisePropertyChanged("WorkAreaPositioning");
				RaisePropertyChanged("WorkAreaPadding");
			});
		}
		#endregion
	}
}
