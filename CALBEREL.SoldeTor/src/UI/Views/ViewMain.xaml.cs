/*
 * Runs the app's main screen: a flyout page whose TabbedPage shows web-view tabs chosen from the
 * server's features, licenses and service version, next to a side menu of actions. The constructor
 * builds the tabs, subscribes to MessagingCenter messages and fills the menu, and OnUnload undoes
 * those subscriptions and deinitialises the tabs. Tab changes, whether tapped by the user or
 * requested by a MESSAGE_SELECTTAB message, end in PerformActionsForSelectedTab. That method
 * clears transient UI, handles badges, rebuilds the toolbar and, when the tab carries Data, opens
 * a detail view after a delay. selectedTabId is the state shared between that method and
 * ResetBadge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Newtonsoft.Json;

using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Journal;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Model;
using CALBEREL.SoldeTor.Net;
using SoldeTor.Softphone.Core.Engine;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.Views
{
	public partial class ViewMain : FlyoutPage, IViewConnectionState, IViewCustomNavigation, IViewShown, IViewUnload
	{
		#region Private fields

		/// <summary>
		/// Id of the tab PerformActionsForSelectedTab last handled. It starts as Unknown so the
		/// first selection never resets a badge, and ResetBadge reads it on GetState servers to
		/// choose which journal entries to mark.
		/// </summary>
		private Tabs selectedTabId;
		/// <summary>
		/// Top-level tab view models, in display order, bound as the TabbedPage ItemsSource; child
		/// tabs hang off ChildTabs. Home is always added first, so First() in
		/// HandleMessageSelectTab has an entry to return.
		/// </summary>
		private List<ViewModelMainTab> tabs;

		#endregion

		#region Ctor

		/// <summary>
		/// InitializeComponent must run before InitializeTabs and InitializeMenu, because both use
		/// TabbedPage and ListViewMenu. The log entries mark startup progress under the
		/// app-starting key.
		/// </summary>
		public ViewMain ()
		{
			LogEntriesCollector.Instance.AddLogEntry ( LogEntriesCollector.AppStarting_Collection_Key, "Start ViewMain" );

			this.InitializeComponent ();

			LogEntriesCollector.Instance.AddLogEntry ( LogEntriesCollector.AppStarting_Collection_Key, "Start initialize tabs" );

			this.InitializeTabs ();

			this.InitializeMenu ();

			LogEntriesCollector.Instance.AddLogEntry ( LogEntriesCollector.AppStarting_Collection_Key, "ViewMain Initialized" );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Navigation of the inner NavigationPage element rather than this flyout page's own
		/// Navigation property.
		/// </summary>
		public INavigation CustomNavigation
		{
			get { return this.NavigationPage.Navigation; }
		}

		/// <summary>
		/// Holds the bound view model, not a Page, because the TabbedPage is filled through
		/// ItemsSource. Setting it to a different item switches tabs and raises CurrentPageChanged.
		/// </summary>
		public object SelectedTab
		{
			get { return this.TabbedPage.SelectedItem; }
			private set { this.TabbedPage.SelectedItem = value; }
		}

		/// <summary>
		/// Pages generated by the ItemTemplate, one ViewMainTabPage for each view model in tabs.
		/// </summary>
		public IList<Page> Tabs
		{
			get { return this.TabbedPage.Children; }
		}

		#endregion

		#region Overrides

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// HasCalls is tested first, so SelectedCall is only read when a call exists; on iOS a
			// call awaiting the user's reaction brings the softphone view back when this page
			// reappears.
			if ( CallService.Instance.HasCalls && Device.RuntimePlatform.Equals ( "iOS" ) && CallService.Instance.SelectedCall.IsInReadyForUserReactionState () )
			{
				NavigationManager.Instance.DisplayViewSoftphone ( false );
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Opens the chat with the given id. It returns at once when the server lacks ClearActions
		/// support or a ViewChat already exists. Otherwise it waits DELAY_VIEW and skips if the
		/// chat view is current by then. It then waits until the model reaches BeginInit before
		/// navigating. The delay continuation runs off the UI thread, so navigation is posted to
		/// the main thread.
		/// </summary>
		private void DisplayViewChat ( string chatId, bool supportsModelInitializationStates )
		{
			if ( !supportsModelInitializationStates || !NavigationManager.Instance.GetExistingViews<ViewChat> ().Count.Equals ( 0 ) )
			{
				return;
			}
			Task.Delay ( Base.UI.DELAY_VIEW ).ContinueWith ( ( t ) =>
			{
				if ( NavigationManager.Instance.CurrentViewType == ViewTypes.Chat )
				{
					return;
				}
				App.ExecuteOnState ( ModelInitializationStates.BeginInit, () =>
				{
					Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayViewChat ( chatId, false ); } );
				} );
			} );
		}

		/// <summary>
		/// Same guards and delay as DisplayViewChat. It then fetches the chat state by id. A
		/// non-null conversation is serialized to JSON and passed to the Home tab's
		/// $.app.setChatDetails script before the details view is shown. A null result and a failed
		/// request both end in the same alert.
		/// </summary>
		private void DisplayViewChatDetails ( string id, bool supportsModelInitializationStates )
		{
			if ( !supportsModelInitializationStates || !NavigationManager.Instance.GetExistingViews<ViewChatDetails> ().Count.Equals ( 0 ) )
			{
				return;
			}
			Task.Delay ( Base.UI.DELAY_VIEW ).ContinueWith ( ( t ) =>
			{
				if ( NavigationManager.Instance.CurrentViewType == ViewTypes.ChatDetails )
				{
					return;
				}
				App.ExecuteOnState ( ModelInitializationStates.BeginInit, () =>
				{
					ChatsManager.Instance.GetChatState ( id, ( conversation ) =>
					{
						if ( conversation != null )
						{
							NavigationManager.Instance.EvaluateJavascript ( "$.app.setChatDetails", new string[] { JsonConvert.SerializeObject ( conversation ) }, UI.Navigation.Tabs.Home, false );
							Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayViewChatDetails (); } );
							return;
						}
						Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayAlert ( Texts.App, Texts.AlertGetChatStateForActiveMeetingFailed, Texts.OK ); } );
							}, ( exception ) =>
						{
							Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayAlert ( Texts.App, Texts.AlertGetChatStateForActiveMeetingFailed, Texts.OK ); } );
						} );
				} );
			} );
		}

		/// <summary>
		/// Same guard, delay and BeginInit wait as DisplayViewChat, ending in the journal item view
		/// for the given id.
		/// </summary>
		private void DisplayViewJournalItem ( string journalItemId, bool supportsModelInitializationStates )
		{
			if ( !supportsModelInitializationStates || !NavigationManager.Instance.GetExistingViews<ViewJournalItem> ().Count.Equals ( 0 ) )
			{
				return;
			}
			Task.Delay ( Base.UI.DELAY_VIEW ).ContinueWith ( ( t ) =>
			{
				if ( NavigationManager.Instance.CurrentViewType == ViewTypes.JournalItem )
				{
					return;
				}
				App.ExecuteOnState ( ModelInitializationStates.BeginInit, () =>
				{
					Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayViewJournalItem ( journalItemId ); } );
				} );
			} );
		}

		/// <summary>
		/// Has no version or existing-view guard. The continuation is scheduled on the caller's
		/// synchronization context, so it runs on the UI thread when called from
		/// PerformActionsForSelectedTab, which itself runs on the UI thread.
		/// </summary>
		private void DisplayViewPresence ()
		{
			Task.Delay ( Base.UI.DELAY_VIEW ).ContinueWith ( ( t ) =>
			{
				if ( NavigationManager.Instance.CurrentViewType != ViewTypes.Presence )
				{
					NavigationManager.Instance.DisplayViewPresence ( true );
				}
			}, TaskScheduler.FromCurrentSynchronizationContext () );
		}

		/// <summary>
		/// Same pattern as the other display helpers, but it waits for the Init state rather than
		/// BeginInit, and opens the reminder with only its id.
		/// </summary>
		private void DisplayViewReminder ( string reminderId, bool supportsModelInitializationStates )
		{
			if ( !supportsModelInitializationStates || !NavigationManager.Instance.GetExistingViews<ViewReminder> ().Count.Equals ( 0 ) )
			{
				return;
			}
			Task.Delay ( Base.UI.DELAY_VIEW ).ContinueWith ( ( t ) =>
			{
				if ( NavigationManager.Instance.CurrentViewType == ViewTypes.Reminder )
				{
					return;
				}
				App.ExecuteOnState ( ModelInitializationStates.Init, () =>
				{
					Device.BeginInvokeOnMainThread ( () => { NavigationManager.Instance.DisplayViewReminder ( reminderId, null, null, null ); } );
				} );
			} );
		}

		/// <summary>
		/// Forwards a child-tab selection message, whose payload is the selected child view model,
		/// to the child-tab data handling.
		/// </summary>
		private void HandleMessageSelectedChildTab ( Page sender, ViewModelMainTabBase childTab )
		{
			this.PerformActionsForSelectedChildTab ( childTab );
		}

		/// <summary>
		/// Item1 is the target tab id and Item2 the data the tab should act on. Top-level tabs are
		/// searched before child tabs, and the first id match wins. An unknown id falls back to the
		/// first tab, Home, with its Data cleared.
		/// </summary>
		private void HandleMessageSelectTab ( INavigationManager navigationManager, Tuple<Tabs, string> args )
		{
			Device.BeginInvokeOnMainThread ( () =>
			{
				ViewModelMainTabBase t = null;
				if ( ( t = ( from tab in this.tabs
							 select ( ViewModelMainTabBase ) tab )
						  .Concat ( from tab in this.tabs
									from childTab in tab.ChildTabs
									select childTab )
						  .FirstOrDefault ( t2 => t2.Id == args.Item1 ) ) == null )
				{
					t = this.tabs.First ();
					t.Data = null;
				}
				else
				{
					t.Data = args.Item2;
				}
				// A null Parent is treated as a top-level tab. When it is already selected,
				// assigning SelectedTab would raise no CurrentPageChanged, so the actions run
				// directly; otherwise the assignment triggers them through the event.
				if ( t.Parent == null )
				{
					if ( this.SelectedTab.Equals ( t ) )
					{
						this.PerformActionsForSelectedTab ();
						return;
					}
					this.SelectedTab = t;
					return;
				}
				else
				{
					// For a child tab, for example Meetings under Appointments, the child is
					// selected through NavigationManager first. Its parent is then selected in the
					// same way as a top-level tab, so the parent tab's actions run.
					NavigationManager.Instance.SelectChildTab ( t.Id );
					if ( this.SelectedTab.Equals ( t.Parent ) )
					{
						this.PerformActionsForSelectedTab ();
						return;
					}
					this.SelectedTab = t.Parent;
				}
			} );
		}

		private void HandleMessageSetMenuSwipe ( INavigationManager navigationManager, bool gestureEnabled )
		{
			Device.BeginInvokeOnMainThread ( () =>
			{
				// Writes the flag only when it differs from the current value.
				if ( this.IsGestureEnabled != gestureEnabled )
				{
					this.IsGestureEnabled = gestureEnabled;
				}
			} );
		}

		private void HandleMessageShowMenu ( INavigationManager navigationManager, bool showMenu )
		{
			Device.BeginInvokeOnMainThread ( () =>
			{
				// Opens or closes the flyout menu as the sender requests.
				this.IsPresented = showMenu;
			} );
		}

		/// <summary>
		/// The entries of the main menu whose screen or action exists; "Log out" follows them.
		/// </summary>
		private void InitializeMenu ()
		{
			// Each entry is a (type, label) tuple. ListViewMenu_ItemTapped switches on the type,
			// and the label is what the list shows. Settings and the "Dev Settings" entry are
			// always added after the optional entries.
			var items = new List<Tuple<ViewMainMenuItemTypes, string>> ();
			if ( this.UserCanStartNewChat () )
			{
				items.Add ( Tuple.Create ( ViewMainMenuItemTypes.NewChat, Texts.ActionSheet_MoreJournalItem_NewChat ) );
			}
			if ( this.UserHasMeetings () )
			{
				items.Add ( Tuple.Create ( ViewMainMenuItemTypes.NewMeeting, Texts.ViewMembers_Title_Meetings ) );
			}
			if ( this.UserHasReminders () )
			{
				items.Add ( Tuple.Create ( ViewMainMenuItemTypes.NewReminder, Texts.ViewReminder_Title ) );
			}
			items.Add ( Tuple.Create ( ViewMainMenuItemTypes.Settings, Texts.ViewSettings_Title ) );
			items.Add ( Tuple.Create ( ViewMainMenuItemTypes.DeveloperSettings, "Dev Settings" ) );
			this.ListViewMenu.ItemsSource = items;
		}

		/// <summary>
		/// Builds the tab list in a fixed order. Home and Contacts are always present. Chats,
		/// JournalItems and Appointments or Meetings are added only when their features and service
		/// versions allow. Each tab URL is the request base URI, the page name, "?" and the raw
		/// service version string.
		/// </summary>
		private void InitializeTabs ()
		{
			this.selectedTabId = UI.Navigation.Tabs.Unknown;
			this.tabs = new List<ViewModelMainTab> ();

			this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.Home,
												   "TabHomeSelected.png",
												   "TabHome.png",
												   Texts.ViewMain_Tab_Home,
												   RequestInfo.Uri.AbsoluteUri + "Home?" + VersionInformation.Instance.ServiceVersionRaw,
												   WebViewOptions.None ) );

			this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.Contacts,
												   "TabContactsSelected.png",
												   "TabContacts.png",
												   Texts.ViewMain_Tab_Contacts,
												   RequestInfo.Uri.AbsoluteUri + "Contacts?" + VersionInformation.Instance.ServiceVersionRaw,
												   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled ) );

			// The Chats tab exists whenever the feature is enabled. Without the matching license
			// its Message carries the missing-license text; otherwise Message is null.
			if ( App.ModelFeatures.Contains ( ModelFeatures.StartChat ) )
			{
				this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.Chats,
													   "TabChatsSelected.png",
													   "TabChats.png",
													   Texts.ViewMain_Tab_Chats,
													   RequestInfo.Uri.AbsoluteUri + "Chats?" + VersionInformation.Instance.ServiceVersionRaw,
													   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled )
				{
					Message = ( App.ModelLicenses.Contains ( ModelFeatures.StartChat ) ? null : Texts.AlertMissingLicenseStartChat )
				} );
			}

			// Any one of the four features adds the tab, and any one of the four licenses clears
			// its missing-license message.
			if ( App.ModelFeatures.Contains ( ModelFeatures.CallCenterAgentMode ) || App.ModelFeatures.Contains ( ModelFeatures.EmailAccess ) || App.ModelFeatures.Contains ( ModelFeatures.FaxAccess ) || App.ModelFeatures.Contains ( ModelFeatures.VoiceboxAccess ) )
			{
				this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.JournalItems,
													   "TabJournalItemsSelected.png",
													   "TabJournalItems.png",
													   Texts.ViewMain_Tab_JournalItems,
													   RequestInfo.Uri.AbsoluteUri + "JournalItems?" + VersionInformation.Instance.ServiceVersionRaw,
													   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled )
				{
					Message = ( App.ModelLicenses.Contains ( ModelFeatures.CallCenterAgentMode ) || App.ModelLicenses.Contains ( ModelFeatures.EmailAccess ) || App.ModelLicenses.Contains ( ModelFeatures.FaxAccess ) || App.ModelLicenses.Contains ( ModelFeatures.VoiceboxAccess ) ? null : Texts.AlertMissingLicenseJournalItems )
				} );
			}

			if ( VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ChatSessionId ) )
			{
				// True only on servers with GetState where the MeetAccess license or feature is
				// missing. On servers without GetState it stays false, so Meetings is offered
				// without a license check.
				var meetingsLicenseOrFeatureMissing = ( VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) && ( !App.ModelLicenses.Contains ( ModelFeatures.MeetAccess ) || ( !App.ModelFeatures.Contains ( ModelFeatures.MeetAccess ) ) ) );
				// Servers with reminders get an Appointments parent tab with no URL of its own,
				// holding Agenda, which starts selected, and Reminders, plus Meetings when
				// allowed. Other servers get at most a standalone Meetings tab.
				if ( VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ModelReminders ) )
				{
					var childTabs = new List<ViewModelMainTabBase> ()
					{
						new ViewModelMainTabBase ( UI.Navigation.Tabs.Agenda,
												   "TabMeetingsSelected.png",
												   "TabMeetings.png",
												   Texts.ViewMain_Tab_Agenda,
												   RequestInfo.Uri.AbsoluteUri + "Agenda?" + VersionInformation.Instance.ServiceVersionRaw,
												   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled )
						{
							IsSelected = true
						},
						new ViewModelMainTabBase ( UI.Navigation.Tabs.Reminders,
												   "TabMeetingsSelected.png",
												   "TabMeetings.png",
												   Texts.ViewMain_Tab_Reminders,
												   RequestInfo.Uri.AbsoluteUri + "Reminders?" + VersionInformation.Instance.ServiceVersionRaw,
												   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled )
					};
					if ( !meetingsLicenseOrFeatureMissing )
					{
						childTabs.Add ( new ViewModelMainTabBase ( UI.Navigation.Tabs.Meetings,
														   "TabMeetingsSelected.png",
														   "TabMeetings.png",
														   Texts.ViewMain_Tab_Meetings,
														   RequestInfo.Uri.AbsoluteUri + "Meetings?" + VersionInformation.Instance.ServiceVersionRaw,
														   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled ) );
					}
					this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.Appointments,
														   "TabAppointmentsSelected.png",
														   "TabAppointments.png",
														   Texts.ViewMain_Tab_Appointments )
					{
						ChildTabs = childTabs.ToArray ()
					} );
				}
				else if ( !meetingsLicenseOrFeatureMissing )
				{
					this.tabs.Add ( new ViewModelMainTab ( UI.Navigation.Tabs.Meetings,
														   "TabMeetingsSelected.png",
														   "TabMeetings.png",
														   Texts.ViewMain_Tab_Meetings,
														   RequestInfo.Uri.AbsoluteUri + "Meetings?" + VersionInformation.Instance.ServiceVersionRaw,
														   WebViewOptions.AdjustToKeyboardByAdaptingWebViewBottomContentInset | WebViewOptions.TakeBottomMarginIntoAccountWhenAdjustingToKeyboard | WebViewOptions.ScrollEnabled ) );
				}
			}

			this.IsBusy = false;

			// ItemsSource is assigned only after the list is complete, and the template builds one
			// ViewMainTabPage for each view model.
			this.TabbedPage.ItemsSource = this.tabs;
			this.TabbedPage.ItemTemplate = new DataTemplate ( () => new ViewMainTabPage () );
			this.TabbedPage.CurrentPageChanged += TabbedPage_CurrentPageChanged;

			// Each subscription uses this page as subscriber. OnUnload removes it with the same
			// type arguments and message name, which MessagingCenter needs to match the
			// subscription.
			MessagingCenter.Subscribe<Page, ViewModelMainTabBase> ( this,
																	Messages.MESSAGE_SELECTEDCHILDTAB,
																	( sender, childTab ) =>
																	{
																		this.HandleMessageSelectedChildTab ( sender, childTab );
																	} );

			MessagingCenter.Subscribe<INavigationManager, Tuple<Tabs, string>> ( this,
																				 Messages.MESSAGE_SELECTTAB,
																				 ( sender, args ) =>
																				 {
																					 this.HandleMessageSelectTab ( sender, args );
																				 } );

			MessagingCenter.Subscribe<INavigationManager, bool> ( this, "SetMenuSwipe", ( sender, gestureEnabled ) =>
																						{
																							this.HandleMessageSetMenuSwipe ( sender, gestureEnabled );
																						} );

			MessagingCenter.Subscribe<INavigationManager, bool> ( this, "ShowMenu", ( sender, showMenu ) =>
																					{
																						this.HandleMessageShowMenu ( sender, showMenu );
																					} );

			// Both mark-all-read messages reset the badge of the sending tab, identified by its
			// Id.
			MessagingCenter.Subscribe<ViewModelMainTab> ( this, Messages.MESSAGE_MARKALLCHATSASREAD, ( sender ) =>
			{
				this.ResetBadge ( sender.Id );
			} );

			MessagingCenter.Subscribe<ViewModelMainTab> ( this, Messages.MESSAGE_MARKALLCALLSASREAD, ( sender ) =>
			{
				this.ResetBadge ( sender.Id );
			} );

			// Initializes tab navigation with true once the tabs and subscriptions exist.
			NavigationManager.Instance.InitTab ( true );
		}

		#endregion

		#region Interface methods

		public void OnShown ()
		{
			NavigationManager.Instance.RequestForCallerIdPermissionIfNecessary ();
		}

		/// <summary>
		/// Each removal sits in its own try block, so one failure does not stop the later steps.
		/// </summary>
		public void OnUnload ()
		{
			try
			{
				this.TabbedPage.CurrentPageChanged -= TabbedPage_CurrentPageChanged;
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<Page, ViewModelMainTabBase> ( this, Messages.MESSAGE_SELECTEDCHILDTAB );
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<INavigationManager, Tuple<Tabs, string>> ( this, Messages.MESSAGE_SELECTTAB );
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<INavigationManager, bool> ( this, "SetMenuSwipe" );
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<INavigationManager, bool> ( this, "ShowMenu" );
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<ViewModelMainTab> ( this, Messages.MESSAGE_MARKALLCALLSASREAD );
			}
			catch { }
			try
			{
				MessagingCenter.Unsubscribe<ViewModelMainTab> ( this, Messages.MESSAGE_MARKALLCHATSASREAD );
			}
			catch { }
			try
			{
				// Each tab is deinitialised separately, so one failing Deinit does not prevent the
				// rest.
				this.tabs.ForEach ( ( tab ) =>
				 {
					 try
					 {
						 tab.Deinit ();
					 }
					 catch { };
				 } );
			}
			catch { };
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Handles data delivered for a child tab. Empty data is logged and ignored. For the
		/// Meetings child the data is used as a chat id and opens the chat itself; the top-level
		/// Meetings tab opens chat details instead. Reminders data opens that reminder, and Agenda
		/// data is only logged.
		/// </summary>
		private void PerformActionsForSelectedChildTab ( ViewModelMainTabBase childTab )
		{
			var data = childTab.Data;
			var id = childTab.Id;
			if ( string.IsNullOrEmpty ( data ) )
			{
				LogPushNotifications.Instance.Write ( () => string.Format ( "ViewMain.PerformActionsForSelectedChildTab: no data. Id = [{0}].", id ) );
				return;
			}
			// When the server lacks ClearActions support, every display helper returns at once, so
			// the data is only logged.
			var supportsModelInitializationStates = VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ClearActions );
			LogPushNotifications.Instance.Write ( () => "ViewMain.PerformActionsForSelectedChildTab: handling data. " +
																	   string.Format ( "supportsModelInitializationStates = [{0}], ", supportsModelInitializationStates ) +
																	   string.Format ( "id = [{0}], data = [{1}], ", id, data ) +
																	   string.Format ( "CurrentViewType = [{0}].", NavigationManager.Instance.CurrentViewType ) );
			switch ( id )
			{
				case UI.Navigation.Tabs.Meetings:
				{
					this.DisplayViewChat ( data, supportsModelInitializationStates );
					break;
				}
				case UI.Navigation.Tabs.Reminders:
				{
					this.DisplayViewReminder ( data, supportsModelInitializationStates );
					break;
				}
			}
		}

		private void PerformActionsForSelectedTab ()
		{
			// SelectedTab only ever holds top-level models from tabs, so the cast matches the
			// items bound to the TabbedPage.
			var tab = ( ViewModelMainTab ) this.SelectedTab;
			var id = tab.Id;
			// Clears the keyboard, list actions and paste prompt left by the previous tab, and
			// re-enables the menu swipe gesture.
			NavigationManager.Instance.HideKeyboard ();
			NavigationManager.Instance.HideListActions ();
			NavigationManager.Instance.HidePastePhoneNumber ();
			NavigationManager.Instance.SetMenuSwipe ( true );
			// On servers without GetState, leaving a tab clears the badge of the tab being
			// entered. It does not run on the first selection, while this.selectedTabId is still Unknown, or
			// when the same tab is reselected.
			if ( !VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) && this.selectedTabId != UI.Navigation.Tabs.Unknown && this.selectedTabId != id )
			{
				this.ResetBadge ( id );
			}
			// Updated only after the badge check, because that check compares the previous tab
			// with the new one.
			this.selectedTabId = id;
			this.InitToolbarItem ( id );
			var data = tab.Data;
			// Data stays on the tab after it is handled. Handling it again relies on the
			// existing-view and current-view checks inside the display helpers.
			if ( string.IsNullOrEmpty ( data ) )
			{
				LogPushNotifications.Instance.Write ( () => string.Format ( "ViewMain.PerformActionsForSelectedTab: no data. Id = [{0}].", id ) );
				return;
			}
			var supportsModelInitializationStates = VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ClearActions );
			LogPushNotifications.Instance.Write ( () => string.Format ( "ViewMain.PerformActionsForSelectedTab: handling data. supportsModelInitializationStates = [{0}], id = [{1}], data = [{2}], CurrentViewType = [{3}].", supportsModelInitializationStates, id, data, NavigationManager.Instance.CurrentViewType ) );
			switch ( id )
			{
				case UI.Navigation.Tabs.Chats:
				{
					this.DisplayViewChat ( data, supportsModelInitializationStates );
					break;
				}
				case UI.Navigation.Tabs.JournalItems:
				{
					this.DisplayViewJournalItem ( data, supportsModelInitializationStates );
					break;
				}
				case UI.Navigation.Tabs.Meetings:
				{
					this.DisplayViewChatDetails ( data, supportsModelInitializationStates );
					break;
				}
				// On any other tab the literal "DisplayViewPresence" opens the presence view, and
				// other data is ignored.
				default:
				{
					if ( data == "DisplayViewPresence" )
					{
						this.DisplayViewPresence ();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Targets the Detail page, or the top of its navigation stack when Detail is a
		/// NavigationPage; with no page nothing changes. Toolbar items are always cleared, so tabs
		/// other than Chats and Appointments end up with an empty toolbar.
		/// </summary>
		private void InitToolbarItem ( Tabs id )
		{
			var lastView = this.Detail;
			if ( lastView is NavigationPage )
			{
				lastView = ( ( NavigationPage ) lastView ).Navigation.NavigationStack.LastOrDefault ();
			}
			if ( lastView == null )
			{
				return;
			}
			Device.BeginInvokeOnMainThread ( () =>
			{
				lastView.ToolbarItems.Clear ();
				switch ( id )
				{
					case UI.Navigation.Tabs.Chats:
					{
						if ( !this.UserCanStartNewChat () )
						{
							break;
						}
						lastView.ToolbarItems.Add ( this.CreateNewChatToolbarItem () );
						break;
					}
					case UI.Navigation.Tabs.Appointments:
					{
						if ( this.UserHasMeetings () || this.UserHasReminders () )
						{
							lastView.ToolbarItems.Add ( this.CreateNewAppointmentToolbarItem ( lastView ) );
						}
						break;
					}
				}
			} );
		}

		/// <summary>
		/// Offers only the choices the server allows. The returned string is the tapped button's
		/// label, which CreateNewAppointmentToolbarItem compares against the same texts.
		/// </summary>
		private Task<string> DisplayAppointmentsActionSheet ()
		{
			var buttons = new List<string> ();
			if ( this.UserHasMeetings () )
			{
				buttons.Add ( Texts.ViewMembers_Title_Meetings );
			}
			if ( this.UserHasReminders () )
			{
				buttons.Add ( Texts.ViewMembers_Title_Reminders );
			}
			return NavigationManager.Instance.CurrentView.DisplayActionSheet ( string.Empty, Texts.Cancel, null, buttons.ToArray () );
		}

		private bool UserCanStartNewChat ()
		{
			// Needs GetState support and both the StartChat license and feature.
			return VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) && this.HasFeature ( ModelFeatures.StartChat );
		}

		private bool UserHasReminders ()
		{
			// Depends on the service version alone, with no license or feature check.
			return VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ModelReminders );
		}

		private bool UserHasMeetings ()
		{
			// Needs ChatSessionId support and both the MeetAccess license and feature.
			return VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.ChatSessionId ) && this.HasFeature ( ModelFeatures.MeetAccess );
		}

		private bool HasFeature ( ModelFeatures feature )
		{
			// A feature counts only when it is both licensed and enabled, for example a licensed
			// but disabled feature returns false.
			return App.ModelLicenses.Contains ( feature ) && App.ModelFeatures.Contains ( feature );
		}

		private ToolbarItem CreateNewChatToolbarItem ()
		{
			return new ToolbarItem ( string.Empty, "ToolbarItemPlus", async () => { await NavigationManager.Instance.DisplayViewMembers ( ViewTypes.Main, UI.Navigation.Tabs.Chats ); } );
		}

		private ToolbarItem CreateNewAppointmentToolbarItem ( Page page )
		{
			return new ToolbarItem ( string.Empty, "ToolbarItemPlus", async () =>
			{
				// The continuation runs off the UI thread, so navigation is posted to the main
				// thread. A Cancel tap or dismissal matches neither label and does nothing.
				await this.DisplayAppointmentsActionSheet ().ContinueWith ( t =>
				{
					Device.BeginInvokeOnMainThread ( () =>
					{
						if ( t.Result == Texts.ViewMembers_Title_Meetings )
						{
							NavigationManager.Instance.DisplayViewMembers ( ViewTypes.Main, UI.Navigation.Tabs.Meetings );
							return;
						}
						if ( t.Result == Texts.ViewMembers_Title_Reminders )
						{
							NavigationManager.Instance.DisplayViewReminder ( null, null, null, null );
							return;
						}
					} );
				} );
			} );
		}

		private void ResetBadge ( Tabs id )
		{
			// Servers without GetState only hide the visible badge of the given tab. Servers with
			// GetState instead mark journal entries of the current tab (this.selectedTabId) as read.
			if ( !VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) )
			{
				// Sets the count to 0 with no notification type, and only when the badge is
				// visible.
				if ( Badges.Instance.IsBadgeVisible ( id ) )
				{
					Badges.Instance.SetBadge ( id, 0, BadgeNotificationTypes.None );
				}
				return;
			}
			switch ( this.selectedTabId )
			{
				// Only the Chats and JournalItems tabs mark entries; other tabs leave the journal
				// unchanged.
				case UI.Navigation.Tabs.Chats:
				{
					if ( VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) )
					{
						JournalManager.Instance.SetAllChatEntriesToRead ();
						break;
					}
					JournalManager.Instance.SetAllChatEntriesToNotNew ();
					break;
				}
				case UI.Navigation.Tabs.JournalItems:
				{
					if ( VersionInformation.Instance.CheckServiceVersion ( ServiceVersions.GetState ) )
					{
						JournalManager.Instance.SetAllFaxAndVoiceEntriesToRead ();
						break;
					}
					JournalManager.Instance.SetAllFaxAndVoiceEntriesToNotNew ();
					break;
				}
			}
		}

		#endregion

		#region Interface methods

		/// <summary>
		/// Forwards the state to every generated tab page. A page that does not implement
		/// IViewConnectionState would make the cast throw.
		/// </summary>
		public void SetConnectionState ( ConnectionStates connectionState )
		{
			foreach ( var tabPage in this.Tabs )
			{
				( ( IViewConnectionState ) tabPage ).SetConnectionState ( connectionState );
			}
		}

		private void TabbedPage_CurrentPageChanged ( object sender, EventArgs e )
		{
			// Runs for user taps and for the SelectedTab assignments in HandleMessageSelectTab.
			this.PerformActionsForSelectedTab ();
		}

		/// <summary>
		/// An entry closes the menu and opens its target.
		/// </summary>
		private void ListViewMenu_ItemTapped ( object sender, ItemTappedEventArgs e )
		{
			// Clears the list selection so the tapped entry does not stay highlighted.
			this.ListViewMenu.SelectedItem = null;
			this.IsPresented = false;
			// Item1 is the entry type set in InitializeMenu. An unmatched type does nothing beyond
			// closing the menu.
			switch ( ( ( Tuple<ViewMainMenuItemTypes, string> ) e.Item ).Item1 )
			{
				case ViewMainMenuItemTypes.NewChat:
					NavigationManager.Instance.DisplayViewMembers ( ViewTypes.Main, UI.Navigation.Tabs.Chats );
					break;
				case ViewMainMenuItemTypes.NewMeeting:
					NavigationManager.Instance.DisplayViewMembers ( ViewTypes.Main, UI.Navigation.Tabs.Meetings );
					break;
				case ViewMainMenuItemTypes.NewReminder:
					NavigationManager.Instance.DisplayViewReminder ( null, null, null, null );
					break;
				case ViewMainMenuItemTypes.Settings:
					NavigationManager.Instance.DisplayViewSettings ();
					break;
				case ViewMainMenuItemTypes.DeveloperSettings:
					NavigationManager.Instance.DisplayViewDeveloperSettings ();
					break;
			}
		}

		private void LabelLogout_Tapped ( object sender, EventArgs e )
		{
			// Closes the flyout before logging out.
			this.IsPresented = false;
			App.Logout ();
		}

		#endregion
	}
}
