/*
 * Settings page built on a TableView, whose BindingContext is cast to ViewModelSettings
 * throughout. At construction the direct-call section may be removed, and the parallel-calls
 * section's index is recorded before it is hidden. While the page is visible, changes to
 * IsVisibleParallelRinging remove that section or put it back at the recorded index. Tapping the
 * version cell seven times within two seconds opens a hidden view.
 */
using System;
using System.Collections.Generic;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewSettings : ContentPage, IViewConnectionState, IViewShown
	{
		#region membres

		/// <summary>
		/// Position of SectionParallelCalls in the root, taken after the direct-call section may
		/// already be gone.
		/// </summary>
		int _sectionParallelCallsIndex;
		/// <summary>
		/// Tick timestamps of the latest version-cell taps, at most seven, oldest first.
		/// </summary>
		private List<long> taps = null;

		#endregion

		#region constructor

		public ViewSettings()
		{
			InitializeComponent();

			ConfigureInitialLayout();
		}

		#endregion

		#region actions

		public void OnShown()
		{
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		#endregion

		#region protected

		/// <summary>
		/// The handler is attached here and removed in OnDisappearing, so repeated appearances
		/// never attach it twice. ConfigureParallelRinging runs after attaching, so a visibility
		/// change it raises is caught.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			((ViewModelSettings)BindingContext).PropertyChanged += ViewModel_PropertyChanged;
			((ViewModelSettings)BindingContext).ConfigureParallelRinging();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			((ViewModelSettings)BindingContext).PropertyChanged -= ViewModel_PropertyChanged;
		}

		void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var settings = (ViewModelSettings)BindingContext;

			if (String.Equals(e.PropertyName, "IsVisibleParallelRinging"))
			{
				if (!settings.IsVisibleParallelRinging)
				{
					HideParallelSection();
				}
				else
				{
					ShowParallelSection();
				}
			}
		}

		#endregion

		#region public

		public void SetConnectionState(ConnectionStates connectionState)
		{
			ViewBase.SetConnectionState(connectionState, BoxView);
		}

		#endregion

		#region private

		void ConfigureInitialLayout()
		{
			// This runs right after InitializeComponent, so BindingContext must already be a
			// ViewModelSettings or the cast throws.
			if (!((ViewModelSettings)BindingContext).IsVisibleDirectCall)
			{
				HideDirectCallSection();
			}

			// The index is read before hiding, because once the section is removed IndexOf can no
			// longer find it.
			_sectionParallelCallsIndex = TableView.Root.IndexOf(SectionParallelCalls);

			HideParallelSection();
		}

		void HideParallelSection()
		{
			if (TableView.Root.Contains(SectionParallelCalls))
			{
				TableView.Root.Remove(SectionParallelCalls);
			}
		}

		void ShowParallelSection()
		{
			// Insert accepts any index up to Count, where an index equal to Count appends. The
			// Count check keeps a shrunken root from making it throw.
			if (!TableView.Root.Contains(SectionParallelCalls) && TableView.Root.Count >= _sectionParallelCallsIndex)
			{
				TableView.Root.Insert(_sectionParallelCallsIndex, SectionParallelCalls);
			}
		}

		void HideDirectCallSection()
		{
			if (TableView.Root.Contains(SectionDirectCall))
			{
				TableView.Root.Remove(SectionDirectCall);
			}
		}

		#endregion

		protected void ButtonDataPrivacy_Clicked(object sender, EventArgs args)
		{
			MessagingCenter.Send<IJSBridge, string>(JSBridge.Instance, Messages.MESSAGE_OPENURL, Localization.Texts.Url_DataPrivacy);
		}

		protected void ButtonDiagnostic_Clicked(object sender, EventArgs args)
		{
			NavigationManager.Instance.DisplayViewSettingsDiagnostic();
		}
		
		/// <summary>
		/// The "as" cast lets the toggle be skipped when BindingContext is not a ViewModelSettings.
		/// Start-up log entries are sent only when there are some.
		/// </summary>
		protected async void ImageCell_ServiceVersion_Tapped(object sender, EventArgs e)
		{
			var viewmodelSettings = BindingContext as ViewModelSettings;

			viewmodelSettings?.ToggleServiceVersion();

			var logEntries = LogEntriesCollector.Instance.GetLogEntries(LogEntriesCollector.AppStarting_Collection_Key);

			if (!string.IsNullOrEmpty(logEntries))
			{
				await LogSender.Send(this, logEntries);
			}
		}

		protected async void ImageCell_Version_Tapped(object sender, EventArgs e)
		{
			if (taps == null)
			{
				taps = new List<long>();
			}

			// Ticks are 100-nanosecond units, and only the last seven are kept.
			taps.Add(DateTime.Now.Ticks);

			if (taps.Count > 7)
			{
				taps.RemoveAt(0);
			}

			if (taps.Count <= 6)
			{
				return;
			}

			// Example: seven taps 0.3 seconds apart span 1.8 seconds, so the hidden view opens;
			// taps 0.4 seconds apart span 2.4 seconds, so it does not.
			var elapsedTicks = taps[6] - taps[0];
			var elapsedSpan = new TimeSpan(elapsedTicks);

			if (elapsedSpan.TotalSeconds < 2)
			{
				await NavigationManager.Instance.DisplayViewEasterEgg();
			}
		}
	}
}
