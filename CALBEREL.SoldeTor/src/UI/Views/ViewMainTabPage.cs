/*
 * Builds and runs the page for one main tab: a full-width web view, or a tab bar of child tabs
 * over a strip of web views that slide sideways. OnBindingContextChanged rebuilds the whole layout
 * from the bound ViewModelMainTab. It fills childTabLabels and ChildTabs in the same index order,
 * plus the badge and label dictionaries, and later code indexes across them on that basis. Taps
 * and MESSAGE_SELECTCHILDTAB both lead to SelectChildTab, which moves the selection, loads the
 * chosen web view and animates the indicator and web views. FadeIn, set by OnDisappearing, decides
 * whether the next OnAppearing fades the page in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Converters;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Resources;
using CALBEREL.SoldeTor.UI.ViewModels;
using Xamarin.Forms;
using LineBreakMode = Xamarin.Forms.LineBreakMode;
using Device = Xamarin.Forms.Device;
using Label = Xamarin.Forms.Label;

namespace CALBEREL.SoldeTor.UI.Views
{
	/// <summary>
	/// SetConnectionState and the WebViews property connect the page to the connection-state and
	/// web-view interfaces it implements.
	/// </summary>
	public class ViewMainTabPage : ContentPage, IViewConnectionState, IViewWebView
	{
		#region Members

		/// <summary>
		/// Created only when the model has child tabs, so it stays null for a page with a single
		/// web view.
		/// </summary>
		private BoxView childTabIndicator;
		/// <summary>
		/// Holds one label per child tab, in child-tab order, so index i here matches ChildTabs[i];
		/// cleared and refilled on every binding-context change.
		/// </summary>
		private readonly List<Label> childTabLabels = new List<Label>();
		private BoxView connectionStateBar;
		/// <summary>
		/// Read once in the constructor and used as the width of each web-view slot when computing
		/// horizontal offsets.
		/// </summary>
		private readonly double screenWidth;

		#endregion
		#region Properties

		private Button MarkAllAsReadButton { get; set; }
		public List<WebViewUI> ChildTabs { get; private set; }
		/// <summary>
		/// Keyed by child tab Id, so SetBadge can reach a tab's badge frame and count label without
		/// searching.
		/// </summary>
		private Dictionary<Tabs, Label> ChildTabBadgeCounts { get; set; }
		private Dictionary<Tabs, Frame> ChildTabBadges { get; set; }
		/// <summary>
		/// Maps each tab label to the grid that wraps it with its badge; SelectChildTab reads that
		/// grid's position and width to place the indicator.
		/// </summary>
		private Dictionary<Label, View> LabelToTab { get; set; }
		/// <summary>
		/// Stays false until the first OnAppearing, so the first appearance is not animated.
		/// </summary>
		public bool FadeIn { get; set; }

		public ViewModelMainTab Model
		{
			get { return BindingContext as ViewModelMainTab; }
		}

		public List<WebViewUI> WebViews
		{
			get { return ChildTabs; }
		}

		#endregion


		#region Constructors

		public ViewMainTabPage()
		{
			screenWidth = Screen.Instance.Size.Width;
			ChildTabs = new List<WebViewUI>();
			ChildTabBadges = new Dictionary<Tabs, Frame>();
			ChildTabBadgeCounts = new Dictionary<Tabs, Label>();
			LabelToTab = new Dictionary<Label, View>();
			FadeIn = false;

			MessagingCenter.Subscribe<INavigationManager, Tabs>(this, Messages.MESSAGE_SELECTCHILDTAB, (sender, tab) =>
			{
				for (int i = 0; i < ChildTabs.Count; i++)
				{
					// Index i is used for both ChildTabs and childTabLabels, relying on
					// OnBindingContextChanged having filled them in the same order; only entries
					// whose model has a non-null Parent can match.
					if (ChildTabs[i].Model.Parent != null && ChildTabs[i].Model.Id == tab)
					{
						Label childTabLabel = childTabLabels[i];
						Device.BeginInvokeOnMainThread(() => SelectChildTab(childTabLabel));
						break;
					}
				}
			});
			SetConnectionState(NavigationManager.Instance.ConnectionState);
		}

		#endregion

		void LoadSource()
		{
			// When nothing is selected, or the selected web view is hidden because its message is
			// showing, no load happens.
			WebViewUI selectedChildTab = ChildTabs.FirstOrDefault(c => c.Model.IsSelected);
			if (selectedChildTab != null && selectedChildTab.WebView.IsVisible)
			{
				// The first call assigns the model's Source; later calls reload only when Reload
				// was set, and the flag is cleared either way.
				if (selectedChildTab.Source == null)
					selectedChildTab.Source = selectedChildTab.Model.Source;
				else if (selectedChildTab.Reload)
					selectedChildTab.WebView.Reload();
				selectedChildTab.Reload = false;
			}
		}

		protected override void OnAppearing()
		{
			if (FadeIn)
			{
				// The callback value runs from 0 to 1 every 16 ms, undoing the Opacity = 0 set in
				// OnDisappearing.
				this.Animate("OnAppearing", value => Opacity = value, 16, Base.UI.ANIMATION_GENERAL_LENGTH, Easing.CubicOut);
			}
			else
			{
				FadeIn = true;
			}

			Model.IsSelected = true;

			// Android shows the app name on the parent, iOS the title of this tab's Id, and other
			// platforms leave the parent title unchanged.
			switch (Device.RuntimePlatform) 
			{
				case Device.Android: SetTitle(Texts.App); break;
				case Device.iOS:
					switch (Model.Id)
					{
						case Tabs.Chats: SetTitle(Texts.ViewMain_Tab_Chats_Title); break;
						case Tabs.Contacts: SetTitle(Texts.ViewMain_Tab_Contacts_Title); break;
						case Tabs.Home: SetTitle(Texts.ViewMain_Tab_Home_Title); break;
						case Tabs.JournalItems: SetTitle(Texts.ViewMain_Tab_JournalItems_Title); break;
						case Tabs.Meetings: SetTitle(Texts.ViewMain_Tab_Meetings_Title); break;
						case Tabs.Reminders: SetTitle(Texts.ViewMain_Tab_Reminders_Title); break;
						case Tabs.Agenda: SetTitle(Texts.ViewMain_Tab_Agenda_Title); break;
						case Tabs.Appointments: SetTitle(Texts.ViewMain_Tab_Appointments_Title); break;
					}
					break;
			}

			Model.UpdateBackToCallNavigationButton();
			Model.UpdateCallPartner();
			LoadSource();
		}

		void SetTitle(string title)
		{
			((TabbedPage)Parent).Title = title;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			ViewModelMainTabBase[] childTabs = Model.ChildTabs;
			// Position of the first selected child tab, or 0 when none is selected; for selections
			// [false, true, false] this gives 1.
			int index = childTabs.Select((c, i) => new { ChildTab = c, Index = i }).FirstOrDefault(i => i.ChildTab.IsSelected)?.Index ?? 0;
			ChildTabBadges = new Dictionary<Tabs, Frame>();
			ChildTabBadgeCounts = new Dictionary<Tabs, Label>();
			LabelToTab = new Dictionary<Label, View>();
			ChildTabs.Clear();
			childTabLabels.Clear();
			// Row for the back-to-call bar; with child tabs the rows are tab bar, this row, status
			// bar, content, otherwise the tab-bar row is omitted.
			RowDefinition searchbarRow = new RowDefinition { Height = GridLength.Auto };
			Grid grid = new Grid
			{
				ColumnSpacing = 0,
				RowDefinitions = childTabs.Any()
										? new RowDefinitionCollection
										{
											new RowDefinition { Height = GridLength.Auto },
											searchbarRow,
											new RowDefinition { Height = Base.UI.NETWORKSTATUSBAR_HEIGHT },
											new RowDefinition { Height = GridLength.Star }
										}
										: new RowDefinitionCollection
										{
											searchbarRow,
											new RowDefinition { Height = Base.UI.NETWORKSTATUSBAR_HEIGHT },
											new RowDefinition { Height = GridLength.Star }
										},
				RowSpacing = 0
			};
			// Advanced as each bar is added, so the web views land on the star row whether or not
			// a tab bar exists.
			int row = 0;
			// Without child tabs, one web view is bound to the main model itself.
			if (!childTabs.Any())
				ChildTabs.Add(new WebViewUI
				{
					BindingContext = Model
				});
			else
			{
				ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
				for(int i = 0; i < childTabs.Length; i++)
					columns.Add(new ColumnDefinition { Width = GridLength.Star });
				Grid tabBar = new Grid
				{
					BackgroundColor = Colors.BarBackground,
					ColumnSpacing = 0,
					ColumnDefinitions = columns,
					Padding = new Thickness(0, 0, 0, Base.UI.CHILDTABS_PADDING / 2),
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = Base.UI.CHILDTABS_INDICATOR_HEIGHT }
					},
					RowSpacing = 0
				};
				for (int i = 0; i < childTabs.Length; i++)
				{
					View tab = CreateTabWithBadge(i, childTabs[i]);
					tabBar.Children.Add(tab, i, 0);
					ChildTabs.Add(new WebViewUI { BindingContext = childTabs[i] });
				}
				// Starts under the selected tab: with screenWidth 360, three tabs and index 1,
				// TranslationX is 120 and the width is 120 minus twice the padding, which the
				// margins then inset.
				childTabIndicator = new BoxView
				{
					BackgroundColor = Colors.Accent,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Fill,
					Margin = new Thickness(Base.UI.CHILDTABS_PADDING, 0, Base.UI.CHILDTABS_PADDING, 0),
					TranslationX = index * screenWidth / childTabs.Length,
					WidthRequest = screenWidth/childTabs.Length - Base.UI.CHILDTABS_PADDING * 2
				};
				tabBar.Children.Add(childTabIndicator, 0, 1);
				// Spans every column in the second tab-bar row and is positioned only by
				// TranslationX.
				Grid.SetColumnSpan(childTabIndicator, childTabs.Length);
				grid.Children.Add(tabBar, 0, row++);
			}
			Label label = new Label
			{
				HeightRequest = 20,
				BackgroundColor = Colors.DialpadButtonDialBackground,
				TextColor = Colors.DialpadButtonDialForeground
			};
			label.SetBinding(Label.TextProperty, "CallPartner");

			StackLayout backToCallBar = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Colors.DialpadButtonDialBackground,
				Padding = new Thickness(0, 5)
			};
			backToCallBar.SetBinding(VisualElement.IsVisibleProperty, "IsActiveCallNavigationButtonVisible");
			StackLayout container = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			backToCallBar.Children.Add(container);
			Image receiverWhite = new Image { Source = "ReceiverWhite.png", HeightRequest = 15, WidthRequest = 15, BackgroundColor = Colors.DialpadButtonDialBackground, };
			container.Children.Add(receiverWhite);
			container.Children.Add(label);
			container.BackgroundColor = Colors.DialpadButtonDialBackground;
			TapGestureRecognizer backToCallTapGestureRecognizer = new TapGestureRecognizer();
			backToCallTapGestureRecognizer.Tapped += BackToCall_Tapped;
			backToCallBar.GestureRecognizers.Add(backToCallTapGestureRecognizer);
			grid.Children.Add(backToCallBar, 0, row++);
			connectionStateBar = new BoxView
			{
				BackgroundColor = Colors.NetworkStatusConnected,
				HeightRequest = Base.UI.NETWORKSTATUSBAR_HEIGHT,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start
			};
			grid.Children.Add(connectionStateBar, 0, row++);

			int tabIndex = 0;
			foreach (WebViewUI webView in ChildTabs)
			{
				// All web views share one grid cell and are offset by whole screen widths from the
				// selected one; with index 1 and three tabs the offsets are -360, 0 and 360.
				webView.TranslationX = tabIndex++ * screenWidth - index * screenWidth;
				grid.Children.Add(webView, 0, row);
			}
			// Added only when the service version supports GetState; it shares the web-view row,
			// drawn on top and aligned to the bottom.
			if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
			{
				MarkAllAsReadButton = CreateMarkAllAsReadButton();
				MarkAllAsReadButton.SetBinding(VisualElement.IsVisibleProperty, "MarkAllAsReadButtonVisible");
				grid.Children.Add(MarkAllAsReadButton, 0, row++);
			}

			foreach (WebViewUI webView in ChildTabs)
			{
				webView.Message.SetBinding(VisualElement.IsVisibleProperty, "MessageVisible");
				webView.Message.SetBinding(Label.TextProperty, "Message");
				webView.WebView.SetBinding(UI.Controls.WebView.OptionsProperty, "Options");
				// The negated binding makes the message and the web view mutually exclusive, and
				// LoadSource only loads a visible web view.
				webView.WebView.SetBinding(VisualElement.IsVisibleProperty, "MessageVisible", converter: new NegateBooleanConverter());
			}

			if (Device.RuntimePlatform.Equals(Device.Android) || Device.RuntimePlatform.Equals(Device.iOS))
			{
				// The tab icon is bound only on Android and iOS.
				this.SetBinding(IconImageSourceProperty, "IconImageSource");
			}

			this.SetBinding(IsEnabledProperty, "IsEnabled");
			this.SetBinding(TitleProperty, "Title");

			Content = grid;
		}

		void BackToCall_Tapped(object sender, EventArgs e)
		{
			NavigationManager.Instance.DisplayViewSoftphone(true);
		}

		View CreateTabWithBadge(int index, ViewModelMainTabBase childTab)
		{
			// Label and badge share one row, the label in the star column and the badge in the
			// auto column; the badge starts hidden until SetBadge gives it a count.
			Label tabLabel = CreateTabLabel(index, childTab);
			Label badgeCount = CreateBadgeLabel(index);
			Frame badgeFrame = new Frame
			{
				CornerRadius = 9,
				HeightRequest = 18,
				WidthRequest = 18,
				BackgroundColor = GetBadgeColor(),
				BorderColor = GetBadgeColor(),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(1, 1, 1, 1),
				Padding = new Thickness(0, 0, 0, 0),
				Content = badgeCount,
				IsVisible = false,
				HasShadow = false
			};
			Grid content = new Grid
			{
				BackgroundColor = Colors.BarBackground,
				ColumnSpacing = 0,
				ColumnDefinitions = new ColumnDefinitionCollection
									{
										new ColumnDefinition { Width = GridLength.Star },
										new ColumnDefinition { Width = GridLength.Auto }
									},
				Padding = new Thickness(0, 0, 0, Base.UI.CHILDTABS_PADDING / 2),
				RowDefinitions = new RowDefinitionCollection
								   {
										new RowDefinition { Height = GridLength.Auto }
								   },
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.Center
			};

			content.Children.Add(tabLabel, 0, 0);
			content.Children.Add(badgeFrame, 1, 0);

			TapGestureRecognizer childTabGestureRecognizer = new TapGestureRecognizer();
			// Only the label gets the recognizer, so the tap handler can cast its sender to Label.
			childTabGestureRecognizer.Tapped += ChildTabGestureRecognizer_Tapped;
			tabLabel.GestureRecognizers.Add(childTabGestureRecognizer);

			childTabLabels.Add(tabLabel);
			// Dictionary.Add throws on a repeated Id, so each child tab Id must be unique within
			// one model.
			ChildTabBadges.Add(childTab.Id, badgeFrame);
			ChildTabBadgeCounts.Add(childTab.Id, badgeCount);
			LabelToTab.Add(tabLabel, content);
			return content;
		}

		/// <summary>
		/// Android uses the Small font; other platforms use Mini, with a top margin of 3 instead of
		/// 2 on narrow screens.
		/// </summary>
		Label CreateBadgeLabel(int index)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return new Label
					{
						HorizontalOptions = LayoutOptions.Fill,
						HorizontalTextAlignment = TextAlignment.Center,
						Margin = new Thickness(2, 0, 2, 2),
						TabIndex = index,
						Text = "",
						TextColor = Colors.BadgeForeground,
						VerticalOptions = LayoutOptions.Start,
						FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.Small)
					};
				case Device.iOS:
				default:
					return new Label
					{
						HorizontalOptions = LayoutOptions.Fill,
						HorizontalTextAlignment = TextAlignment.Center,
						Margin = new Thickness(2, IsNarrowScreen() ? 3 : 2, 2, 2),
						TabIndex = index,
						Text = "",
						TextColor = Colors.BadgeForeground,
						VerticalOptions = LayoutOptions.Start,
						FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.Mini)
					};
			}
		}

		Label CreateTabLabel(int index, ViewModelMainTabBase childTab)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return new Label
					{
                        HorizontalOptions = LayoutOptions.Fill,
						HorizontalTextAlignment = TextAlignment.End,
						Margin = new Thickness(Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING / 2),
						TabIndex = index,
						Text = childTab.Title,
						TextColor = childTab.IsSelected ? Colors.Accent : Colors.BarText,
						LineBreakMode = LineBreakMode.NoWrap,
						FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.Tiny)
					};
				case Device.iOS:
				default:
					return new Label
					{
						HorizontalOptions = LayoutOptions.Fill,
						HorizontalTextAlignment = TextAlignment.End,
						Margin = new Thickness(Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING, Base.UI.CHILDTABS_PADDING / 2),
						TabIndex = index,
						Text = childTab.Title,
						TextColor = childTab.IsSelected ? Colors.Accent : Colors.BarText,
						LineBreakMode = LineBreakMode.NoWrap,
						FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.Tiny)
					};
			}
		}

		Color GetBadgeColor()
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return Colors.BadgeBackground;
				case Device.iOS:
				default:
					return Colors.IOSBadgeBackground;
			}
		}

		/// <summary>
		/// Tabs without a badge, including every tab on a page without child tabs, are ignored.
		/// </summary>
		public void SetBadge(Tabs subtab, int count)
		{
			if (!ChildTabBadges.ContainsKey(subtab))
			{
				return;
			}

			// Zero hides the badge and clears its text; any other count shows it.
			if (count == 0)
			{
				ChildTabBadges[subtab].IsVisible = false;
				ChildTabBadgeCounts[subtab].Text = "";
			}
			else
			{
				ChildTabBadges[subtab].IsVisible = true;
				string badgeCount = BadgeCountToString(count);
				int badgeWidth = IsNarrowScreen() ? 20 : 25;
				// One character keeps the 18-wide circle of CornerRadius 9, and two widen it:
				// count 3 gives "3" at 18, while count 12 gives "9+" at 25, or 20 on a narrow
				// screen.
				ChildTabBadges[subtab].WidthRequest = badgeCount.Length < 2 ? 18 : badgeWidth;
				ChildTabBadgeCounts[subtab].Text = badgeCount;
			}
		}

		bool IsNarrowScreen()
		{
			// Compares the physical pixel width, not device-independent units, against 650.
			return Device.Info.PixelScreenSize.Width < 650;
		}

		string BadgeCountToString(int count)
		{
			// Counts of ten and above collapse to "9+", so a non-negative count never needs more
			// than two characters.
			if (count >= 10)
				return "9+";
			else
				return count.ToString();
		}

		Button CreateMarkAllAsReadButton()
		{
			Button markAllAsReadButton = new Button
			{
				Margin = new Thickness(10),
				Padding = new Thickness(10, 5, 10, 5),				
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Style = App.GetStyle("ButtonBlue"),
				StyleId = "ButtonBlue",
				Text = Texts.ViewMain_ButtonMarkAllAsRead_Text,
				Command = Model.MarkAllAsReadCommand,
				HeightRequest = 30
			};

			return markAllAsReadButton;
		}

		protected override void OnDisappearing()
		{
			// Opening a detail view keeps opacity and selection, and the return is not faded; any
			// other departure hides the page, deselects it and fades it in next time.
			if (NavigationManager.Instance.IsDetailView)
			{
				FadeIn = false;
			}
			else
			{
				FadeIn = true;
				Opacity = 0;
				Model.IsSelected = false;
			}
		}

		void SelectChildTab(Label label)
		{
			NavigationManager.Instance.HideKeyboard();
			NavigationManager.Instance.HideListActions();
			NavigationManager.Instance.SetMenuSwipe(true);
			int oldSelectedIndex = 0;
			int newSelectedIndex = 0;
			// The old index stays 0 when no child tab was selected; the loop also indexes
			// ChildTabs, so both lists must be the same length.
			for (int i = 0; i < childTabLabels.Count; i++)
			{
				childTabLabels[i].TextColor = Colors.BarText;
				if (childTabLabels[i] == label)
					newSelectedIndex = i;
				if (ChildTabs[i].Model.IsSelected)
				{
					oldSelectedIndex = i;
					ChildTabs[i].Model.IsSelected = false;
				}
			}

			label.TextColor = Colors.Accent;
			ChildTabs[newSelectedIndex].Model.IsSelected = true;
			// Selection flags are set before LoadSource, which looks up the selected child tab.
			LoadSource();

			try
			{
				// Any indicator animation still running is aborted before a new one starts, and
				// any exception from this is swallowed.
				if (childTabIndicator.AnimationIsRunning("ChildTab"))
				{
					childTabIndicator.AbortAnimation("ChildTab");
				}
			}
			catch { }

			View tabContent = LabelToTab[label];
			double fromTranslationXIndicator = childTabIndicator.TranslationX;
			// Centres the indicator under the tab grid, minus the padding its margin adds: a grid
			// at X 120 and width 100 with an 80-wide indicator gives 130 minus the padding.
			double toTranslationXIndicator = tabContent.X + (tabContent.Width - childTabIndicator.Width) / 2 - Base.UI.CHILDTABS_PADDING;
			// Total slide for the web views: moving from tab 0 to tab 2 on a 360-wide screen gives
			// -720, so tab 2 ends at offset 0.
			double translationX = (oldSelectedIndex - newSelectedIndex) * screenWidth;
			// Interpolates indicator and web views with the same 0-to-1 value; when finished, it
			// sends MESSAGE_SELECTEDCHILDTAB with the new tab's model.
			this.Animate("ChildTab", value =>
			{
				childTabIndicator.TranslationX = fromTranslationXIndicator * (1 - value) + toTranslationXIndicator * value;
				for (int i = 0; i < ChildTabs.Count; i++)
				{
					ChildTabs[i].TranslationX = (i - oldSelectedIndex) * screenWidth + translationX * value;
				}
			}, 16, Base.UI.ANIMATION_CHILDTABS_INDICATOR, Easing.CubicInOut, (p1, p2) => MessagingCenter.Send<Page, ViewModelMainTabBase>(this, Messages.MESSAGE_SELECTEDCHILDTAB, ChildTabs[newSelectedIndex].Model));
		}

		public void SetConnectionState(ConnectionStates connectionState)
		{
			// Hands the status bar built in OnBindingContextChanged to ViewBase, which applies the
			// state to it.
			ViewBase.SetConnectionState(connectionState, this.connectionStateBar);
		}

		/// <summary>
		/// Fires only for tab labels, so the sender is always the Label to select.
		/// </summary>
		void ChildTabGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			SelectChildTab((Label)sender);
		}
	}
}
