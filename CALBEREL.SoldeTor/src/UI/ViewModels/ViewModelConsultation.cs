using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewItems;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Utility.Server.Models;
using StateMachineEvents = SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// Contact list for choosing the target of a consultation or redirect (Relayer). A typed phone
	/// number is offered first; a tapped contact opens its detail page, a tapped number is used at
	/// once.
	/// </summary>
	public class ViewModelConsultation : ViewModelConsultationBase
	{
		#region Fields
		private string _searchText;
		#endregion

		#region Constructors
		public ViewModelConsultation()
		{
			Contacts = new ObservableCollection<ViewItemBaseSection<string, ViewItemContact>>();
			SearchCommand = new Command<string>(async (text) =>
			{
				_searchText = text;
				await Populate();
			});
		}
		#endregion

		#region Properties
		public ObservableCollection<ViewItemBaseSection<string, ViewItemContact>> Contacts { get; }

		public ICommand SearchCommand { get; }

		public string SearchPlaceholder => Texts.ViewConsultationSearchPlaceholder;

		public string Title => Texts.ViewConsultation_Title;
		#endregion

		#region Methods
		/// <summary>
		/// Fills the list from the contact sources with the current search text: an own number
		/// section when the text is a phone number, then the company contacts and the phone's
		/// contacts, or a single info row when nothing is found.
		/// </summary>
		public async Task Populate()
		{
			var searchText = _searchText;

			try
			{
				var contacts = (await ContactService.Instance.GetContacts(string.IsNullOrWhiteSpace(searchText) ? null : searchText.Trim())).ToList();

				// A newer search has started meanwhile; its result wins.
				if (!string.Equals(searchText, _searchText))
				{
					return;
				}

				Contacts.Clear();

				if (!string.IsNullOrWhiteSpace(searchText) && IsPhoneNumber(searchText))
				{
					var number = searchText.Trim();
					Contacts.Add(new ViewItemBaseSection<string, ViewItemContact>(string.Empty, new[]
					{
						new ViewItemContact
						{
							Title = number,
							IsCustomNumberVisible = true,
							InfoTitle = Texts.ViewConsultationCustomNumberDescription,
							PrimaryCommand = new Command(() => UseNumber(number))
						}
					}));
				}

				var companyContacts = contacts.Where(c => c.Source != ContactLite.SourceType.Device).Select(CreateItem).ToList();
				var localContacts = contacts.Where(c => c.Source == ContactLite.SourceType.Device).Select(CreateItem).ToList();

				if (companyContacts.Any())
				{
					Contacts.Add(new ViewItemBaseSection<string, ViewItemContact>(Texts.ViewConsultation_ContactListHeader, companyContacts));
				}

				if (localContacts.Any())
				{
					Contacts.Add(new ViewItemBaseSection<string, ViewItemContact>(Texts.ViewConsultation_LocalContactHeader, localContacts));
				}

				if (!Contacts.Any())
				{
					Contacts.Add(new ViewItemBaseSection<string, ViewItemContact>(string.Empty, new[]
					{
						new ViewItemContact { IsInfoViewVisible = true, InfoTitle = Texts.ViewConsultationNoContactFound }
					}));
				}
			}
			catch (Exception exception)
			{
				await NavigationManager.Instance.DisplayAlert(exception.GetTitle(), exception.GetDisplayMessage(), exception.GetDismissButtonTitle());
			}
		}

		private ViewItemContact CreateItem(ContactLite contact)
		{
			return new ViewItemContact
			{
				Title = contact.ProcessedDisplayName,
				TitleSuffix = contact.Company,
				PrimaryCommand = new Command(async () =>
				{
					ContactService.Instance.SelectedContact = contact;
					await NavigationManager.Instance.DisplayViewConsultationContactDetail(Relayer);
				})
			};
		}

		/// <summary>
		/// Closes the list and queues the consultation call or the redirect to the number, as the
		/// contact detail page does for a contact's number.
		/// </summary>
		private void UseNumber(string number)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await NavigationManager.Instance.PopModalAsync(true);

				var callService = CallService.Instance.Dependencies.CallService;
				switch (Relayer)
				{
					case Relayers.Consultation:
						callService.AddEventToQueue(StateMachineEvents.EventNames.StartConsultation, number);
						break;
					case Relayers.Redirect:
						callService.AddEventToQueue(StateMachineEvents.EventNames.Redirect, new RedirectEventArgs(callService.SelectedCall?.Id ?? Guid.Empty, number));
						break;
				}
			});
		}
		#endregion
	}
}
