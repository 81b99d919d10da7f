/*
 * Supplies the shared view-model layer: extension overloads map exception types to localized
 * title, message and dismiss texts, and ViewModelBase gives each view model modal-aware page
 * padding, version strings from VersionInformation and view closing through NavigationManager. Its
 * RaisePropertyChanged override re-evaluates command availability whenever an ICommand property is
 * reported as changed. IsPhoneNumber offers a loose digit check for dialed input.
 */
using System.Reflection;
using System.Windows.Input;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Resources;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Extensions;
using SoldeTor.Softphone.Core.ViewModels;
using SoldeTor.Utility.Server.Exceptions;
using Colors = CALBEREL.SoldeTor.UI.Resources.Colors;
using VersionInformation = CALBEREL.SoldeTor.Environment.VersionInformation;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	// this extensions does not really belong here,
	// it's just more convenient to keep them in a UI specific project,
	// since a lot of the stuff we need is UI specific.
	public static class ApiExceptionExtensions
	{
		/// <summary>
		/// C# picks among these overloads by the expression's compile-time type, so a value typed
		/// as System.Exception gets the generic texts whatever its runtime type.
		/// </summary>
		public static string GetDisplayMessage(this ExceptionDeviceNotFound ex)
		{
			 return Localization.Texts.ExceptionDeviceNotFoundMessage;
		}

		public static string GetTitle(this ExceptionDeviceNotFound ex)
		{
			return Localization.Texts.ExceptionDeviceNotFoundTitle;
		}

		public static string GetDismissButtonTitle(this ExceptionDeviceNotFound ex)
		{
			return Localization.Texts.OK;
		}
		
		public static string GetDisplayMessage(this ExceptionTelephonyServiceNotConnected ex)
		{
			return Localization.Texts.ExceptionTelephonyServiceNotConnectedMessage;
		}

		public static string GetTitle(this ExceptionTelephonyServiceNotConnected ex)
		{
			return Localization.Texts.ExceptionTelephonyServiceNotConnectedTitle;
		}

		public static string GetDismissButtonTitle(this ExceptionTelephonyServiceNotConnected ex)
		{
			return Localization.Texts.OK;
		}

		public static string GetDisplayMessage(this ExceptionInvalidNumber ex)
		{
			return Localization.Texts.ExceptionInvalidNumberMessage;
		}

		public static string GetTitle(this ExceptionInvalidNumber ex)
		{
			return Localization.Texts.ExceptionInvalidNumberTitle;
		}

		public static string GetDismissButtonTitle(this ExceptionInvalidNumber ex)
		{
			return Localization.Texts.OK;
		}
		
		/// <summary>
		/// The ExceptionApi and System.Exception overloads share the generic title and message, and
		/// every overload here uses the OK text for the dismiss button.
		/// </summary>
		public static string GetDisplayMessage(this ExceptionApi ex)
		{
			return Localization.Texts.ExceptionGenericMessage;
		}

		public static string GetTitle(this ExceptionApi ex)
		{
			return Localization.Texts.ExceptionGenericTitle;
		}

		public static string GetDismissButtonTitle(this ExceptionApi ex)
		{
			return Localization.Texts.OK;
		}
		public static string GetDisplayMessage(this System.Exception ex)
		{
			return Localization.Texts.ExceptionGenericMessage;
		}

		public static string GetTitle(this System.Exception ex)
		{
			return Localization.Texts.ExceptionGenericTitle;
		}

		public static string GetDismissButtonTitle(this System.Exception ex)
		{
			return Localization.Texts.OK;
		}
    }

	public class ViewModelBase : NotifyPropertyChangedBase
	{
		/// <summary>
		/// False shows the formatted service version, and ToggleServiceVersion flips it to show the
		/// raw one.
		/// </summary>
		bool serviceVersionRaw;

		public ViewModelBase()
		{
			this.serviceVersionRaw = false;
		}

		public Thickness PagePadding
		{
			get
			{
				if (NavigationManager.Instance.IsModalView)
				{
					// the current ModalView gets pushed down by the statusBar Height,
					// so we must add padding to the ModalView

					switch (Device.RuntimePlatform)
					{
						case Device.Android: return new Thickness(0, 24, 0, 0);
						case Device.iOS: return new Thickness(0, 20, 0, 0);
					}
				}
				// Non-modal views, and modal views on platforms other than Android and iOS, fall
				// through to zero padding.
				return new Thickness(0);
			}
		}

		public string ServiceVersion
		{
			get
			{
				if (this.serviceVersionRaw)
				{
					return VersionInformation.Instance.ServiceVersionRaw;
				}

				return VersionInformation.Instance.ServiceVersion;
			}
		}

		public string Version
		{
			get
			{ 
				return VersionInformation.Instance.Version; 
			}
		}

		protected void CloseView()
		{
			// Navigation is marshalled onto the main thread, so CloseView returns before the pop
			// completes.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (NavigationManager.Instance.IsModalView)
				{
					await NavigationManager.Instance.PopModalAsync(true);
				}
				else
				{
					await NavigationManager.Instance.PopAsync();
				}

			});
		}
		public void ToggleServiceVersion()
		{
			this.serviceVersionRaw = !this.serviceVersionRaw;
			// The name is raised by hand because ServiceVersion has no setter, and bound views
			// then re-read the getter in the other format.
			base.RaisePropertyChanged("ServiceVersion");
		}

		protected override void RaisePropertyChanged(PropertyInfo propInfo)
		{
			base.RaisePropertyChanged(propInfo);

			// A changed ICommand property is read back by reflection, and only Xamarin.Forms
			// Command instances get ChangeCanExecute, so buttons bound to them re-query
			// CanExecute.
			if (propInfo.PropertyType == typeof(ICommand))
			{
				var command = GetPropValue(this, propInfo.Name) as Command;
				if (command != null)
				{
					command.ChangeCanExecute();
				}
			}
		}
 
		private object GetPropValue(object src, string propName)
		{
			// The lookup uses the runtime type, so properties declared in derived view models are
			// found.
			return src.GetType().GetProperty(propName).GetValue(src, null);
		}

		protected bool IsPhoneNumber(string number)
		{
			// Spaces, plus signs, hyphens and parentheses are stripped before matching 3 to 20
			// digits; "+41 (44) 123-45" becomes "414412345", nine digits, and passes, while any
			// letter fails.
			var numberText = number.Trim().Replace(" ", "").Replace("+", "").Replace("-", "").Replace("(", "").Replace(")", "");
			return System.Text.RegularExpressions.Regex.Match(numberText, "^\\d{3,20}$").Success;
		}

	}
}
