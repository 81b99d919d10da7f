/*
 * Shows the detail of the selected contact while a call is being consulted or redirected: the
 * contact's photo, phone numbers and live presence. The constructor assigns the contact through
 * its property, so the photo starts loading straight away. When the view appears, presence is
 * subscribed and the event hub handler is hooked, and when it disappears both are undone. Both
 * steps are skipped when the contact is known and is not a user contact. Picking a number closes
 * two modal pages and then queues either a start-consultation or a redirect event to the call
 * engine, depending on Relayer.
 */
using System;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Services.BusinessLogic;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.EventArgs;
using SoldeTor.Softphone.Core.ViewModels;
using SoldeTor.Utility.Server;
using SoldeTor.Utility.Server.EventHub.V2.Events;
using SoldeTor.Utility.Server.Exceptions;
using SoldeTor.Utility.Server.Models;
using StateMachineEvents = SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
    public class ViewModelConsultationContactDetail : ViewModelConsultationBase, IViewModelConsultPage
    {
        #region Fields

        /// <summary>
        /// Captured once at construction; the consultation command later uses it to reach the call
        /// service that receives the queued events.
        /// </summary>
        readonly global::SoldeTor.Softphone.Core.DependencyInjection.IDependencyContainer _dependencyResolver;
        string _presenceInfo;
        PresenceState _contactPresenceState;
        string _presenceNotice;
        bool _shouldDisplayPresence;
        bool _shouldDisplayNextAppointment;
        ContactLite _consultationContact;
        ImageSource _contactPhotoSource;

        #endregion

        #region Properties

        /// <summary>
        /// Read anew on each access, so attach and detach act on whatever hub the communication
        /// manager holds at that moment.
        /// </summary>
        private global::SoldeTor.Utility.Hub.IEventHub _eventHub => ServerCommunicationManagement.Instance.EventHub;

        #endregion


        #region Constructors

        public ViewModelConsultationContactDetail()
        {
            _dependencyResolver = CallService.Instance.Dependencies;
            // Assigned through the property rather than the field so the setter also starts
            // LoadContactPhoto.
            ConsultationContact = ContactService.Instance.SelectedContact;
        }

        #endregion


        #region Subscribe and Unsubscribe

        /// <summary>Is triggered when viewmodel can access the view on OnAppearing</summary>
        public void OnAppearView ()
        {
            // The task is not awaited, so the view returns before the subscription finishes;
            // errors are handled inside the method.
            SubscribePresenceIfNecessary();
        }

        private async Task SubscribePresenceIfNecessary()
        {
            // A null contact falls through and still subscribes; only a known non-user contact
            // hides the presence block.
            if (ConsultationContact != null && ConsultationContact.IsUserContact == false)
            {
                ShouldDisplayPresence = false;
                return;
            }

            try
            {
                // The subscription runs before the hub is attached and the handler added, so a
                // throw here leaves nothing hooked.
                var presence = await ContactService.Instance.SubscribePresence();
                _eventHub.AttachEvents(global::SoldeTor.Utility.Hub.HubEventsType.Presence);
                _eventHub.PresenceChangedEvent += EventHub_PresenceChanged;
                UpdatePresence(presence);
            }
            catch (Exception)
            {
                // Any failure in the block hides presence, including one after the handler was
                // already added.
                ShouldDisplayPresence = false;
            }
        }

        private void UpdatePresence(PresenceItem presence)
        {
            if (presence == null)
            {
                ShouldDisplayPresence = false;
                return;
            }

            ContactPresenceState = presence.State;
            PresenceInfo = presence.Info;
            // An empty notice leaves the previous PresenceNotice in place; a notice "Busy" is
            // shown as "- Busy".
            if (string.IsNullOrEmpty(presence.Notice) == false)
            {
                PresenceNotice = $"- {presence.Notice}";
            }
            // Presence and next appointment are not shown together; a valid presence hides the
            // appointment.
            ShouldDisplayNextAppointment = false;
            ShouldDisplayPresence = true;
        }

        /// <summary>Is triggered when viewmodel can access the view on OnDisappearing</summary>
        public void OnDisappearView()
        {
            UnsubscribePresenceIfNecessary();
        }

        private async Task UnsubscribePresenceIfNecessary()
        {
            // Same guard as the subscription, so only the cases that subscribed are unsubscribed.
            if (ConsultationContact != null && ConsultationContact.IsUserContact == false)
            {
                return;
            }

            // Failures are swallowed so that leaving the page never raises.
            try
            {
                _eventHub.DetachEvents(global::SoldeTor.Utility.Hub.HubEventsType.Presence);
                _eventHub.PresenceChangedEvent -= EventHub_PresenceChanged;
                await ContactService.Instance.UnsubscribePresence();
            }
            catch (Exception)
            {
            }
        }

        private void EventHub_PresenceChanged(PresenceChangedEvent presenceChangedEvent)
        {
            // Null events, events without an item, and events for a subscription other than the
            // selected contact's are ignored.
            if(presenceChangedEvent != null && 
               presenceChangedEvent.PresenceItem != null && 
               presenceChangedEvent.SubscriptionId ==  ContactService.Instance.SelectedContactSubscriptionId)
            {
                UpdatePresence(presenceChangedEvent.PresenceItem);
            }
        }

        #endregion

        #region ViewModel

        /// <summary>
        /// Falls back to the placeholder image when the contact is null, has no photo, or the
        /// download fails.
        /// </summary>
        private async Task LoadContactPhoto()
        {
            if(ConsultationContact?.HasPhoto ?? false)
            {
                try
                {
                    // load contact photo
                    ContactPhotoSource = await ContactService.Instance.GetContactPhoto(ConsultationContact.Source, ConsultationContact.Id);            
                }
                catch(Exception ex)
                {
                    // The exception is wrapped so the alert can take its title, message and button
                    // text from ExceptionApi; the placeholder is set only after the alert call
                    // returns.
                    var exc = new ExceptionApi(ex.Message, ex.InnerException);
                    await NavigationManager.Instance.DisplayAlert(exc.GetTitle(), exc.GetDisplayMessage(), exc.GetDismissButtonTitle());
                    ContactPhotoSource = ImageSource.FromFile("UserCircle.png");
                }
            }
            else
            {
                ContactPhotoSource = ImageSource.FromFile("UserCircle.png");
            }
        }

        #region Texts for Bindings

        public string PresenceTitle => Texts.ViewConsultationContactDetail_Presence;
        public string CompanyNumberTitle => Texts.ViewConsultationContactDetail_CompanyNumber;
        public string MobileNumberTitle => Texts.ViewConsultationContactDetail_MobileNumber;
        public string PrivateNumberTitle => Texts.ViewConsultationContactDetail_PrivateNumber;
        public string OtherNumberTitle => Texts.ViewConsultationContactDetail_OtherNumber;
        #endregion

        #region Properties for Bindings

        public string PresenceInfo
        {
            get => _presenceInfo;
            set => Set(ref _presenceInfo, value);
        }

        public PresenceState ContactPresenceState
        {
            get => _contactPresenceState;
            set => Set(ref _contactPresenceState, value);
        }
        public string PresenceNotice
        {
            get => _presenceNotice;
            set => Set(ref _presenceNotice, value);
        }

        public bool ShouldDisplayPresence
        {
            get => _shouldDisplayPresence;
            set => Set(ref _shouldDisplayPresence, value);
        }
        public bool ShouldDisplayNextAppointment
        {
            get => _shouldDisplayNextAppointment;
            set => Set(ref _shouldDisplayNextAppointment, value);
        }

        public ContactLite ConsultationContact
        {
            get => _consultationContact;
            set
            {
                Set( ref _consultationContact, value, nameof(ConsultationContact) );
                // Runs after every assignment and is not awaited, so the photo arrives later
                // through ContactPhotoSource.
                LoadContactPhoto();
            }
        }

        public ImageSource ContactPhotoSource
        {
            get => _contactPhotoSource;
            set => Set( ref _contactPhotoSource, value );
        }

        /// <summary>
        /// Linked to ConsultationContact through DependsOn; a null contact, or a null or empty
        /// number, gives false.
        /// </summary>
        [DependsOn( nameof( ConsultationContact ) )]
        public bool HasMobileNumber => !String.IsNullOrEmpty(ConsultationContact?.MobileNumber);

        [DependsOn( nameof( ConsultationContact ) )]
        public bool HasCompanyNumber => !String.IsNullOrEmpty(ConsultationContact?.CompanyNumber);

        [DependsOn( nameof( ConsultationContact ) )]
        public bool HasPrivateNumber => !String.IsNullOrEmpty(ConsultationContact?.PrivateNumber);

        [DependsOn( nameof( ConsultationContact ) )]
        public bool HasOtherNumber => !String.IsNullOrEmpty(ConsultationContact?.OtherNumber);


        #endregion


        #region Command for Bindings

        /// <summary>
        /// A new Command is built on each read. Only string parameters act, and the command can
        /// always execute.
        /// </summary>
        public Command ConsultationCommand => new Command<object>
        (
            (object obj) =>
            {
                // ReSharper disable once PatternAlwaysOfType
                if(obj != null && obj is string number)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Two modal pages are closed before the event is queued, so the engine
                        // gets the event after navigation completes.
                        await NavigationManager.Instance.PopModalAsync(true);
                        await NavigationManager.Instance.PopModalAsync(true);
                        
                        // Relayer values other than these two only close the pages.
                        switch( Relayer )
                        {
                            case Relayers.Consultation:
                                _dependencyResolver.CallService.AddEventToQueue(StateMachineEvents.EventNames.StartConsultation, number);
                                break;
                            case Relayers.Redirect:
                                // Uses the selected call's id, or Guid.Empty when no call is
                                // selected.
                                _dependencyResolver.CallService.AddEventToQueue(
                                    StateMachineEvents.EventNames.Redirect,
                                    new RedirectEventArgs(_dependencyResolver.CallService.SelectedCall?.Id ?? Guid.Empty, number));
                                break;
                        }

                    });
                }
            },
            (obj) =>
            {
                return true;
            }
        );
        #endregion

        #endregion
    }
}
