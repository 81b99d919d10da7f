/*
 * Holds the bindable state of one main tab: icons, title, badge, web source and options, message,
 * and call-related flags. Icon notifications are raised only on Android and iOS, and
 * IconImageSource is derived from IsSelected. The constructor subscribes to four call service
 * events that refresh the back-to-call button and the call partner name, and Cleanup removes them.
 * Equality and hashing depend only on the tab Id.
 */
using System;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.ViewModels;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	public class ViewModelMainTabBase : NotifyPropertyChangedBase
	{
		#region Members

		private int badge;
		private string data;
		private string iconImageSourceSelected;
		private string iconImageSourceUnselected;
		private bool isActiveCallNavigationButtonVisible;
		private bool isEnabled;
		private bool isSelected;
		private bool markAllAsReadButtonVisible;
		private string message;
		private WebViewOptions options;
		private string source;
		private string title;
		#endregion

		#region Constructors
		public ViewModelMainTabBase(Tabs id, string iconImageSourceSelected, string iconImageSourceUnselected, string title, string source, WebViewOptions options)
		{
			// Initialisation goes through the property setters, so a value that differs from the
			// field default raises a notification. Badge set to 0 equals its default and raises
			// none.
			this.Badge = 0;
			this.Data = null;
			this.IconImageSourceSelected = iconImageSourceSelected;
			this.IconImageSourceUnselected = iconImageSourceUnselected;
			this.Id = id;
			this.IsEnabled = true;
			this.IsSelected = false;
			this.Options = options;
			this.Parent = null;
			this.Source = source;
			this.Title = title;

			// These event subscriptions keep this instance referenced by the call service until
			// Cleanup runs.
			CallService.Instance.SelectedCallChanged += UpdateBackToCallNavigationButton;
			CallService.Instance.CallServiceInitialized += UpdateBackToCallNavigationButton;

			CallService.Instance.CallPartnerChanged += UpdateCallPartner;
			CallService.Instance.CallStateChanged += UpdateCallPartner;
		}

		internal void UpdateCallPartner()
		{
			// Takes the display name of the selected call's partner on every partner or call state
			// change.
			this.CallPartner = CallService.Instance.SelectedCall.Partner.DisplayName;
		}

		internal void UpdateBackToCallNavigationButton()
		{
			var selectedCall = CallService.Instance.SelectedCall;
			// The button shows whenever the selected call has a non-empty Guid Id.
			IsActiveCallNavigationButtonVisible = selectedCall.Id != Guid.Empty;
		}

		#endregion

		#region Properties
		public int Badge
		{
			get => this.badge;
			set
			{
				if (value != this.badge)
				{
					this.badge = value;

					this.OnPropertyChanged(nameof(this.Badge));
				}
			}
		}

		public string Data
		{
			get
			{
				// Reading clears the value, so Data is used once: after setting "x", the first
				// read returns "x" and the next returns null.
				string data = this.data;

				this.data = null;

				return data;
			}
			set => this.data = value;
		}

		public bool IsActiveCallNavigationButtonVisible
		{
			get => isActiveCallNavigationButtonVisible;
			set => Set(ref isActiveCallNavigationButtonVisible, value);
		}

		/// <summary>
		/// Derived from IsSelected; the setters of IsSelected and both icon sources raise its
		/// notification.
		/// </summary>
		public string IconImageSource { get => this.IsSelected ? this.IconImageSourceSelected : this.IconImageSourceUnselected; }

		public string IconImageSourceSelected
		{
			get => this.iconImageSourceSelected;
			set
			{
				if (value != this.iconImageSourceSelected)
				{
					this.iconImageSourceSelected = value;

					// On other platforms the new icon is stored, but bindings are not notified.
					if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
					{
						this.OnPropertyChanged(nameof(this.IconImageSourceSelected));
						this.OnPropertyChanged(nameof(this.IconImageSource));
					}
				}
			}
		}

		public string IconImageSourceUnselected
		{
			get => this.iconImageSourceUnselected;
			set
			{
				if (value != this.iconImageSourceUnselected)
				{
					this.iconImageSourceUnselected = value;

					if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
					{
						this.OnPropertyChanged(nameof(this.IconImageSourceUnselected));
						this.OnPropertyChanged(nameof(this.IconImageSource));
					}
				}
			}
		}

		public Tabs Id { get; protected set; }

		public bool IsEnabled
		{
			get => this.isEnabled;
			set
			{
				if (value != this.isEnabled)
				{
					this.isEnabled = value;

					this.OnPropertyChanged(nameof(this.IsEnabled));
				}
			}
		}

		public bool IsSelected
		{
			get => this.isSelected;
			set
			{
				if (value != this.isSelected)
				{
					this.isSelected = value;

					this.OnPropertyChanged(nameof(this.IsSelected));

					if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
					{
						this.OnPropertyChanged(nameof(this.IconImageSource));
					}
				}
			}
		}

		public string Message
		{
			get => this.message;
			set
			{
				if (value != this.message)
				{
					this.message = value;

					this.OnPropertyChanged(nameof(this.Message));
					this.OnPropertyChanged(nameof(this.MessageVisible));
				}
			}
		}

		/// <summary>
		/// A whitespace-only message counts as no message, so MessageVisible is false for " ".
		/// </summary>
		public bool MessageVisible { get => !string.IsNullOrWhiteSpace(this.message); }

		public bool MarkAllAsReadButtonVisible
		{
			get => this.markAllAsReadButtonVisible;
			set
			{
				if (value != this.markAllAsReadButtonVisible)
				{
					this.markAllAsReadButtonVisible = value;

					this.OnPropertyChanged(nameof(this.MarkAllAsReadButtonVisible));
				}
			}
		}

		public WebViewOptions Options
		{
			get => this.options;
			set
			{
				if (value != this.options)
				{
					this.options = value;

					this.OnPropertyChanged(nameof(this.Options));
				}
			}
		}

		/// <summary>
		/// Set by the parent ViewModelMainTab when this tab is assigned to its ChildTabs.
		/// </summary>
		public ViewModelMainTab Parent { get; set; }

		public string Source
		{
			get => this.source;
			set
			{
				if (value != this.source)
				{
					this.source = value;

					this.OnPropertyChanged(nameof(this.Source));
				}
			}
		}

		public string Title
		{
			get => this.title;
			set
			{
				if (value != this.title)
				{
					this.title = value;

					this.OnPropertyChanged(nameof(this.Title));
				}
			}
		}

		private string _callPartner;
		public string CallPartner { get => _callPartner; set => Set(ref _callPartner, value); }

		#endregion

		#region Methods
		/// <summary>
		/// Must match the constructor's subscriptions; ViewModelMainTab.Deinit calls it.
		/// </summary>
		internal void Cleanup()
		{
			CallService.Instance.SelectedCallChanged -= UpdateBackToCallNavigationButton;
			CallService.Instance.CallServiceInitialized -= UpdateBackToCallNavigationButton;
			CallService.Instance.CallPartnerChanged -= UpdateCallPartner;
			CallService.Instance.CallStateChanged -= UpdateCallPartner;
		}

		public override bool Equals(object obj)
		{
			// Two tabs are equal when their hash codes, which are the integer values of their Ids,
			// match, whatever their other properties are.
			if (obj is ViewModelMainTabBase other) return other.GetHashCode().Equals(this.GetHashCode());

			return false;
		}

		public override int GetHashCode() => (int)this.Id;

		/// <summary>
		/// CallerMemberName fills in the calling member's name when the argument is left out; the
		/// setters here pass it explicitly with nameof.
		/// </summary>
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			RaisePropertyChanged(propertyName);
		}
		#endregion
	}
}
