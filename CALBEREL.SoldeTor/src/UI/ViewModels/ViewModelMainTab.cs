/*
 * Extends the tab view model with child tabs and a mark-all-as-read button. When the service
 * version supports GetState, it listens for badge messages and shows the button on the Chats or
 * JournalItems tab whose page in the main view is bound to it. It hides the button after a
 * mark-all message, and other tabs keep it hidden. Tapping the button broadcasts the matching
 * mark-all message. When the softphone is used, the Home tab forwards call service state changes
 * to the web view bridge, and Deinit detaches these handlers and the base class ones.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	public class ViewModelMainTab : ViewModelMainTabBase
	{
		#region Members
		private const string TAG = nameof(ViewModelMainTab);

		private ViewModelMainTabBase[] childTabs;
		#endregion

		#region Constructors
		public ViewModelMainTab(Tabs id, string iconSelected, string iconUnselected, string title)
			: base (id, iconSelected, iconUnselected, title, string.Empty, WebViewOptions.None)
		{
			this.Init();
        }

		public ViewModelMainTab(Tabs id, string iconSelected, string iconUnselected, string title, string source, WebViewOptions options)
			: base(id, iconSelected, iconUnselected, title, source, options)
		{
			this.Init();
		}

		private void Init()
		{
			// An empty array, not null, lets the ChildTabs setter compare with SequenceEqual from
			// the start.
			this.childTabs = new ViewModelMainTabBase[0];
			this.MarkAllAsReadCommand = new Command(() => this.OnMarkAllAsRead());

			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
			{
				MessagingCenter.Subscribe<IBadges, (int, int, BadgeNotificationTypes)>(this, Messages.MESSAGE_SETBADGE, (badges, tuple) =>
				{
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							if (this.Id == Tabs.Chats)
							{
								// Every tab instance receives the same message. Comparing the
								// page's BindingContext with this makes only the tab at the
								// reported index react. A missing main view or an out-of-range
								// index yields null, so nothing changes.
								if (((NavigationManager.Instance.CurrentViewMain as Views.ViewMain)?.Tabs ?? new Page[0]).ElementAtOrDefault(tuple.Item1)?.BindingContext == this)
								{
									// The tuple's first item is the index of the tab in the main
									// view and the second is the count; any count above zero
									// shows the button.
									this.MarkAllAsReadButtonVisible = tuple.Item2 > 0;
								}
							}
							else if (this.Id == Tabs.JournalItems)
							{
								if (((NavigationManager.Instance.CurrentViewMain as Views.ViewMain)?.Tabs ?? new Page[0]).ElementAtOrDefault(tuple.Item1)?.BindingContext == this)
								{
									this.MarkAllAsReadButtonVisible = tuple.Item2 > 0;
								}
							}
							else
							{
								// Tabs other than Chats and JournalItems hide the button on every
								// badge message.
								this.MarkAllAsReadButtonVisible = false;
							}
						}
						catch
						{
						}
					});
                });

				if (this.Id == Tabs.Chats)
				{
					// OnMarkAllAsRead sends this message with a ViewModelMainTab sender, so
					// pressing the button hides it on every subscribed tab of the same kind.
					MessagingCenter.Subscribe<ViewModelMainTab>(this, Messages.MESSAGE_MARKALLCHATSASREAD, (sender) =>
					{
						this.MarkAllAsReadButtonVisible = false;
					});
				}
				else if (this.Id == Tabs.JournalItems)
				{
					MessagingCenter.Subscribe<ViewModelMainTab>(this, Messages.MESSAGE_MARKALLCALLSASREAD, (sender) =>
					{
						this.MarkAllAsReadButtonVisible = false;
					});
				}

				// Initial visibility comes from the current badge state instead of waiting for the
				// first message.
				this.MarkAllAsReadButtonVisible = Badges.Instance.IsBadgeVisible(this.Id);
			}

			if (this.Id == Tabs.Home && VersionInformation.Instance.UseSoftphone())
			{
				CallService.Instance.StateChanged += CallServiceStateChangedHandler;
				CallService.Instance.CallStateChanged += CallService_CallStateChanged;

				// Pushes the current state once so the web view starts in sync.
				CallServiceStateChangedHandler();
			}
		}

		public void Deinit()
		{
			if (this.Id == Tabs.Home && VersionInformation.Instance.UseSoftphone())
			{
				CallService.Instance.StateChanged -= CallServiceStateChangedHandler;
				CallService.Instance.CallStateChanged -= CallService_CallStateChanged;

				// Pushes the state once more after detaching; Cleanup then removes the base class
				// call handlers.
				CallServiceStateChangedHandler();
			}

			this.Cleanup();
		}
		#endregion

		#region Properties
		public ViewModelMainTabBase[] ChildTabs
		{
			get => this.childTabs;
			set
			{
				if (value == null) value = new ViewModelMainTab[0];

				// SequenceEqual uses the Equals override, which compares only Id. So replacing
				// [Chats, Home] with new instances that have those Ids in the same order is
				// ignored, and their Parent is not set.
				if (!value.SequenceEqual(this.childTabs))
				{
					this.childTabs = value;

					foreach (ViewModelMainTabBase child in this.childTabs) child.Parent = this;

					this.OnPropertyChanged(nameof(this.ChildTabs));
				}
			}
		}

		public ICommand MarkAllAsReadCommand { get; private set; }
		#endregion

		#region Methods
		private void OnMarkAllAsRead()
		{
			string message = null;

			switch (this.Id)
			{
				case Tabs.Chats:
					message = Messages.MESSAGE_MARKALLCHATSASREAD;
					break;

				case Tabs.JournalItems:
					message = Messages.MESSAGE_MARKALLCALLSASREAD;
					break;
			}

			// Other tab ids leave message null, and nothing is sent.
			if (!string.IsNullOrEmpty(message))
			{
				MessagingCenter.Send(this, message);
			}
		}

		private void CallService_CallStateChanged()
		{
			this.CallServiceStateChangedHandler();
		}

		private void CallServiceStateChangedHandler()
		{
			if (!VersionInformation.Instance.UseSoftphone()) return;

			JSBridge.Instance.NotifyCallServiceStateChangeToWebView(CallService.Instance.CurrentState);
		}
		#endregion
	}
}
