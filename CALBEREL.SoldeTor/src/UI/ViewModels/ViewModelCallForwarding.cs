using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewItems;
using Xamarin.Forms;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// View model of the call forwarding screen: the forwardings of the active telephony device,
	/// the follow-me devices and a row for a number typed in by hand. Tapping a row applies it and
	/// closes the screen.
	/// </summary>
	public class ViewModelCallForwarding : ViewModelBase
	{
		#region Fields
		private bool _shouldHideKeyboard;
		#endregion

		#region Constructors
		public ViewModelCallForwarding()
		{
			Items = new ObservableCollection<ViewItemCallForwarding>();
			Load();
		}
		#endregion

		#region Properties
		public ObservableCollection<ViewItemCallForwarding> Items { get; }

		/// <summary>
		/// Set when an input was applied, so the view drops the keyboard of the entry last typed in.
		/// </summary>
		public bool ShouldHideKeyboard
		{
			get => _shouldHideKeyboard;
			set => Set(ref _shouldHideKeyboard, value);
		}

		public string Title => Texts.ViewCallForwarding_Title;
		#endregion

		#region Methods
		private async Task Load()
		{
			try
			{
				var callForwardings = await CallForwardingProcessService.Instance.GetAllCallForwardings();

				foreach (var callForwarding in callForwardings)
				{
					Items.Add(new ViewItemCallForwarding
					{
						CallForwarding = callForwarding,
						PrimaryCommand = new Command(async () => await Apply(() => CallForwardingProcessService.Instance.SetCallForwarding(callForwarding.CallNumber, callForwarding.Type)))
					});
				}

				AddFollowMe(CallForwardingProcessService.Instance.CallForwardingFollowMeOn, true);
				AddFollowMe(CallForwardingProcessService.Instance.CallForwardingFollowMeOff, false);

				var manual = new ViewItemCallForwarding
				{
					IsInputField = true,
					ManualCallForwardingType = CallForwardingType.AllCalls,
					Title = Texts.ViewCallForwarding_CallNumberPlaceholder
				};
				manual.EntryChangedCommand = new Command(() => ShouldHideKeyboard = false);
				manual.PrimaryCommand = new Command(async () =>
				{
					// Only a text that reads as a phone number is sent.
					if (!string.IsNullOrWhiteSpace(manual.EntryValue) && IsPhoneNumber(manual.EntryValue))
					{
						await Apply(() => CallForwardingProcessService.Instance.SetCallForwarding(manual.EntryValue.Trim(), manual.ManualCallForwardingType));
					}
				});
				Items.Add(manual);
			}
			catch (Exception exception)
			{
				await NavigationManager.Instance.DisplayAlert(exception.GetTitle(), exception.GetDisplayMessage(), exception.GetDismissButtonTitle());
			}
		}

		private void AddFollowMe(CallForwardingFollowMe followMe, bool isFollowMeOn)
		{
			if (followMe?.Device == null)
			{
				return;
			}

			Items.Add(new ViewItemCallForwarding
			{
				IsFollowMeOn = isFollowMeOn,
				FollowMe = followMe,
				PrimaryCommand = new Command(async () => await Apply(() => CallForwardingProcessService.Instance.SetCallForwardingFollowMe(isFollowMeOn)))
			});
		}

		private async Task Apply(Func<Task> change)
		{
			ShouldHideKeyboard = true;

			try
			{
				await change();
				CloseView();
			}
			catch (Exception exception)
			{
				await NavigationManager.Instance.DisplayAlert(exception.GetTitle(), exception.GetDisplayMessage(), exception.GetDismissButtonTitle());
			}
		}
		#endregion
	}
}
