// Stand-in host program (the phone's person and screen): writes what the screen shows as text, from the Xamarin.Forms page and the "OS" records, and keeps what can be tapped or typed into.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Host;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace SoldeTor.Device
{
	/// <summary>One thing on the screen a person can act on; [n] in the screen text.</summary>
	sealed class Item
	{
		public string Name, Text;
		public Action Tap;
		public Action<string> Type;
	}

	/// <summary>Builds the screen text on the main thread, walking the Forms page (modal stack included) and the recorded dialogs, overlays and notifications.</summary>
	sealed class Screen
	{
		const int MaxRows = 40;
		readonly StringBuilder text = new StringBuilder();
		public readonly List<Item> Items = new List<Item>();
		public readonly List<Android.Webkit.WebView> WebViews = new List<Android.Webkit.WebView>();
		public readonly List<ZXing.Net.Mobile.Forms.ZXingScannerView> Scanners = new List<ZXing.Net.Mobile.Forms.ZXingScannerView>();
		public override string ToString() => text.ToString();

		public static Screen Build()
		{
			var s = new Screen();
			s.BuildAll();
			return s;
		}

		void Line(int depth, string line) => text.Append(' ', depth * 2).AppendLine(line);

		string Add(Item item)
		{
			Items.Add(item);
			return $"[{Items.Count}]";
		}

		void BuildAll()
		{
			var activity = AndroidHost.CurrentActivity;
			if (AndroidHost.PhoneScreen is Android.Content.Intent phone) PhoneScreen(phone);
			else if (activity == null) Line(0, "(home screen: the app shows no activity)");
			else Line(0, $"== activity {activity.GetType().Name}" + (AndroidHost.IsInForeground ? string.Empty : "  (in the background: the home screen shows)"));
			if (activity != null && AndroidHost.IsInForeground) Foreground(activity);
			else Windows(false);
			var posted = AndroidHost.NotificationManager.Posted;
			if (posted.Count > 0) Line(0, "== notifications");
			for (var i = 0; i < posted.Count; i++)
			{
				var n = posted[i].Notification;
				Line(1, $"({i + 1}) #{posted[i].Id}{(posted[i].Tag == null ? string.Empty : " " + posted[i].Tag)} {Quote(n.Title)}: {Quote(n.Text)}{(n.Actions.Count > 0 ? " actions: " + string.Join(" | ", n.Actions.Select(a => a.Title)) : string.Empty)}");
			}
		}

		/// <summary>The phone's own screen in front of the app.</summary>
		void PhoneScreen(Android.Content.Intent intent)
		{
			if (intent.Action == Android.Provider.MediaStore.ActionImageCapture) { Line(0, "== the phone's camera (photo <file> takes the picture; back cancels)"); return; }
			if (intent.Action == Android.Provider.Settings.ActionManageOverlayPermission) { Line(0, $"== the phone's settings: display over other apps, {AndroidHost.PackageName}: {(AndroidHost.CanDrawOverlays ? "allowed" : "denied")} (grant|deny overlay; back returns to the app)"); return; }
			if (intent.Action != Android.Provider.Settings.ActionApplicationDetailsSettings) { Line(0, "== the phone's gallery (pick <file>; back cancels)"); return; }
			Line(0, $"== the phone's settings: app info {AndroidHost.PackageName} (grant|deny <permission>; back returns to the app)");
			foreach (var p in AndroidHost.Manifest.Permissions.Where(AndroidHost.IsRuntimePermission))
				Line(1, $"permission {p.Substring(p.LastIndexOf('.') + 1)}: {(AndroidHost.CheckPermission(p) == Android.Content.PM.Permission.Granted ? "allowed" : "denied")}");
		}

		void Foreground(Activity activity)
		{
			if (activity is FormsAppCompatActivity forms && forms.Platform != null)
			{
				var platform = forms.Platform;
				var modals = platform.ModalStack;
				if (modals.Count > 0) Line(0, $"(modal over {Describe(platform.Page)}{string.Concat(modals.Take(modals.Count - 1).Select(m => " > " + Describe(m)))})");
				Page(modals.LastOrDefault() ?? platform.Page, 0, new List<ToolbarItem>());
			}
			else if (activity.Window?.DecorView is AView root) Native(root, 1);
			Windows(true);
		}

		/// <summary>The windows over the screen: those added through the window manager and the dialogs; with the app in the background only the ones a phone shows over other apps.</summary>
		void Windows(bool appInFront)
		{
			foreach (var overlay in AndroidHost.Overlays) { Line(0, $"== overlay {overlay.GetType().Name}"); Native(overlay, 1); }
			foreach (var dialog in AndroidHost.Dialogs.Where(d => appInFront || d.Window.Attributes.Type is Android.Views.WindowManagerTypes.ApplicationOverlay or Android.Views.WindowManagerTypes.SystemAlert))
			{
				Line(0, $"== {dialog.Describe()}");
				if (dialog is AlertDialog alert) foreach (var b in alert.ButtonTexts) Line(1, $"{Add(new Item { Name = "choice", Text = b, Tap = () => alert.Tap(b) })} choice \"{b}\"");
				if (dialog.ContentView != null) Native(dialog.ContentView, 1);
			}
		}

		static string Describe(Page page) => page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? string.Empty : $" '{page.Title}'") + (page is NavigationPage nav && nav.CurrentPage != null ? $" [{Describe(nav.CurrentPage)}]" : string.Empty);

		void Page(Page page, int depth, List<ToolbarItem> toolbar)
		{
			toolbar = toolbar.Concat(page.ToolbarItems).ToList();
			switch (page)
			{
				case NavigationPage nav:
					Line(depth, $"navigation ({nav.Navigation.NavigationStack.Count} deep)");
					if (nav.CurrentPage != null) Page(nav.CurrentPage, depth, toolbar);
					return;
				case TabbedPage tabs:
					var tabItems = Platform.GetRenderer(tabs)?.View is AView tabsView ? Find<Google.Android.Material.BottomNavigation.BottomNavigationItemView>(tabsView).ToList() : new List<Google.Android.Material.BottomNavigation.BottomNavigationItemView>();
					Line(depth, "tabs: " + string.Join("  ", tabs.Children.Select((child, i) => $"{Add(new Item { Name = child.StyleId, Text = child.Title, Tap = () => SelectTab(tabs, i) })} {child.Title}{Badge(tabItems.ElementAtOrDefault(i))}{(child == tabs.CurrentPage ? " (shown)" : string.Empty)}")));
					if (tabs.CurrentPage != null) Page(tabs.CurrentPage, depth, toolbar);
					return;
				case FlyoutPage flyout:
					Line(depth, $"{Add(new Item { Text = "menu", Tap = () => flyout.IsPresented = !flyout.IsPresented })} menu {(flyout.IsPresented ? "(open)" : string.Empty)}");
					Page(flyout.IsPresented ? flyout.Flyout : flyout.Detail, depth, toolbar);
					return;
			}
			Line(depth, $"== page {Describe(page)}");
			foreach (var t in toolbar.Where(t => !string.IsNullOrEmpty(t.Text) || t.IconImageSource != null))
				Line(depth + 1, $"{Add(new Item { Name = t.StyleId, Text = t.Text, Tap = () => ((IMenuItemController)t).Activate() })} toolbar \"{t.Text ?? t.IconImageSource?.ToString()}\"{(t.IsEnabled ? string.Empty : " (disabled)")}");
			foreach (var child in ((IElementController)page).LogicalChildren) Element(child, depth + 1);
		}

		static void SelectTab(TabbedPage tabs, int index)
		{
			// A person taps the tab's item in the bottom navigation the renderer shows; without a renderer the page is selected directly.
			var item = Platform.GetRenderer(tabs)?.View is AView v ? Find<Google.Android.Material.BottomNavigation.BottomNavigationItemView>(v).ElementAtOrDefault(index) : null;
			if (item == null || !item.PerformClick()) tabs.CurrentPage = tabs.Children[index];
		}

		/// <summary>What the app shows on a tab's item besides its title (its badge count), as " (n)".</summary>
		static string Badge(Google.Android.Material.BottomNavigation.BottomNavigationItemView item) =>
			item == null ? string.Empty : string.Concat(Find<Android.Widget.TextView>(item).Where(t => t.Visibility == Android.Views.ViewStates.Visible && !string.IsNullOrWhiteSpace(t.Text) && t.Text != item.Title).Select(t => $" ({t.Text})"));

		static IEnumerable<T> Find<T>(AView view) where T : AView
		{
			if (view is T t) yield return t;
			if (view is AViewGroup g) for (var i = 0; i < g.ChildCount; i++) foreach (var x in Find<T>(g.GetChildAt(i))) yield return x;
		}

		static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? string.Empty : " " + e.StyleId;
		static string Quote(string s) => s == null ? "\"\"" : "\"" + s.Replace("\n", "\\n") + "\"";
		static string State(VisualElement v) => v.IsEnabled ? string.Empty : " (disabled)";

		void Element(Element element, int depth)
		{
			if (element is Page page) { Page(page, depth, new List<ToolbarItem>()); return; }
			// The connection bar (a BoxView ViewBase colours by the connection state) pulses while connecting, so its opacity says nothing.
			if (element is BoxView bar && bar.IsVisible && ConnectionBar(bar.BackgroundColor) is string state) { Line(depth, $"connection bar{Name(bar)}: {state}"); return; }
			if (!(element is View view) || !view.IsVisible || view.Opacity <= 0) return;
			var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
			switch (view)
			{
				case MR.Gestures.Label touchLabel:
					// A finger touches the label and lifts (MR.Gestures raises Down and Up).
					Line(depth, $"{Add(new Item { Name = touchLabel.StyleId, Text = touchLabel.Text, Tap = () => { touchLabel.OnTouchDown(Point.Zero); touchLabel.OnTouchUp(Point.Zero); } })} touch label{Name(touchLabel)} {Quote(touchLabel.Text)}");
					return;
				case Label label:
					var labelText = label.FormattedText?.ToString() ?? label.Text;
					if (string.IsNullOrWhiteSpace(labelText) && tap == null) return;
					Line(depth, $"{(tap != null ? Add(new Item { Name = label.StyleId, Text = labelText, Tap = () => Tapped(label) }) + " " : string.Empty)}label{Name(label)} {Quote(labelText)}");
					return;
				case Entry entry:
					Line(depth, $"{Add(new Item { Name = entry.StyleId, Text = entry.Placeholder, Tap = () => Focus(entry, true), Type = s => Type(entry, Entry.TextProperty, s) })} entry{Name(entry)} {(entry.IsPassword ? Quote(new string('•', entry.Text?.Length ?? 0)) : Quote(entry.Text))}{(string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : $" (placeholder {Quote(entry.Placeholder)})")}{State(entry)}");
					return;
				case Editor editor:
					Line(depth, $"{Add(new Item { Name = editor.StyleId, Text = editor.Placeholder, Type = s => Type(editor, Editor.TextProperty, s) })} editor{Name(editor)} {Quote(editor.Text)}{State(editor)}");
					return;
				case SearchBar search:
					// Typing into a search bar here also presses its search button at once,
					// whereas on a phone the search runs only when the person presses that button
					// on the keyboard.
					Line(depth, $"{Add(new Item { Name = search.StyleId, Text = search.Placeholder, Type = s => { Type(search, SearchBar.TextProperty, s); search.OnSearchButtonPressed(); } })} search{Name(search)} {Quote(search.Text)}{State(search)}");
					return;
				case Button button:
					Line(depth, $"{Add(new Item { Name = button.StyleId, Text = button.Text, Tap = () => Click(button, () => ((IButtonController)button).SendClicked()) })} button{Name(button)} {Quote(button.Text)}{State(button)}");
					return;
				case ImageButton imageButton:
					Line(depth, $"{Add(new Item { Name = imageButton.StyleId, Text = imageButton.Source?.ToString(), Tap = () => Click(imageButton, imageButton.SendClicked) })} image button{Name(imageButton)} {imageButton.Source}{State(imageButton)}");
					return;
				case Switch toggle:
					Line(depth, $"{Add(new Item { Name = toggle.StyleId, Tap = () => Click(toggle, () => toggle.IsToggled = !toggle.IsToggled) })} switch{Name(toggle)} {(toggle.IsToggled ? "on" : "off")}{State(toggle)}");
					return;
				case CheckBox check:
					Line(depth, $"{Add(new Item { Name = check.StyleId, Tap = () => Click(check, () => check.IsChecked = !check.IsChecked) })} checkbox{Name(check)} {(check.IsChecked ? "checked" : "unchecked")}{State(check)}");
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning) Line(depth, $"(busy{Name(busy)})");
					return;
				case Xamarin.Forms.WebView web:
					WebView(web, web.Source, depth);
					return;
				case CALBEREL.SoldeTor.UI.Controls.WebView appWeb:
					WebView(appWeb, appWeb.Source, depth);
					return;
				case ZXing.Net.Mobile.Forms.ZXingScannerView scanner:
					Scanners.Add(scanner);
					Line(depth, $"camera preview{Name(scanner)} {(scanner.IsScanning ? "(scanning)" : "(off)")}");
					return;
				case ListView list:
					ListView(list, depth);
					return;
				case TableView table:
					Line(depth, $"table{Name(table)}");
					foreach (var section in table.Root)
					{
						if (!string.IsNullOrEmpty(section.Title)) Line(depth + 1, $"section {Quote(section.Title)}");
						foreach (var cell in section) Cell(cell, depth + 2, () => Invoke(cell, "OnTapped"));
					}
					return;
			}
			if (view is MR.Gestures.ContentView touch)
			{
				// A finger touches the view and lifts (MR.Gestures raises Down, Up and Tapped from the touches).
				Line(depth, $"{Add(new Item { Name = touch.StyleId, Text = touch.StyleId, Tap = () => { touch.OnTouchDown(Point.Zero); touch.OnTouchUp(Point.Zero); } })} touch area{Name(touch)}");
				foreach (var child in ((IElementController)view).LogicalChildren) Element(child, depth + 1);
				return;
			}
			if (tap != null) Line(depth, $"{Add(new Item { Name = view.StyleId, Text = view.StyleId, Tap = () => Tapped(view) })} tap area {view.GetType().Name}{Name(view)}");
			else if (view is Image image && image.Source != null && !(image.Source is StreamImageSource)) Line(depth, $"image{Name(image)} {image.Source}");
			foreach (var child in ((IElementController)view).LogicalChildren) Element(child, depth + (tap != null ? 1 : 0));
		}

		static string ConnectionBar(Color color) =>
			color == CALBEREL.SoldeTor.UI.Resources.Colors.NetworkStatusConnecting ? "connecting" : color == CALBEREL.SoldeTor.UI.Resources.Colors.NetworkStatusConnected || color == CALBEREL.SoldeTor.UI.Resources.Colors.NetworkStatusConnectedDark ? "connected" : null;

		void WebView(View web, WebViewSource webSource, int depth)
		{
			var native = Platform.GetRenderer(web)?.View is AView v ? Find<Android.Webkit.WebView>(v).FirstOrDefault() : null;
			var source = webSource is UrlWebViewSource url ? url.Url : webSource is HtmlWebViewSource html ? $"html ({html.Html?.Length ?? 0} chars, base {html.BaseUrl})" : null;
			Line(depth, $"web view{Name(web)} {source}");
			if (native == null) { Line(depth + 1, "(no web view renderer)"); return; }
			WebViews.Add(native);
			Line(depth + 1, $"loaded {native.Url}{(native.IsLoading ? " (loading)" : string.Empty)}; {native.PageContent?.Length ?? 0} chars; JS interfaces: {string.Join(", ", native.JavascriptInterfaces.Keys)}");
			// The page as a person reads it: its paragraphs, each link tappable.
			foreach (System.Text.RegularExpressions.Match p in System.Text.RegularExpressions.Regex.Matches(native.PageContent ?? string.Empty, "<p>(.*?)</p>"))
				Line(depth + 1, "page: " + System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(p.Groups[1].Value, "<a href=\"([^\"]*)\">(.*?)</a>", a =>
				{
					var href = System.Net.WebUtility.HtmlDecode(a.Groups[1].Value);
					var url = Uri.TryCreate(new Uri(native.Url), href, out var u) ? u.OriginalString : href;
					return $"{Add(new Item { Text = System.Net.WebUtility.HtmlDecode(a.Groups[2].Value), Tap = () => Follow(native, url) })} link {a.Groups[2].Value}";
				})));
			var scripts = native.EvaluatedScripts;
			foreach (var script in scripts.Skip(Math.Max(0, scripts.Count - 5))) Line(depth + 1, "js sent: " + Shorten(script, 160));
			if (scripts.Count > 5) Line(depth + 1, $"({scripts.Count} scripts sent in all)");
		}

		/// <summary>The page follows a link: the web view asks its client first, then loads it (where the client may intercept it).</summary>
		public static void Follow(Android.Webkit.WebView web, string url)
		{
			if (!web.WebViewClient.ShouldOverrideUrlLoading(web, new LinkRequest(url))) web.LoadUrl(url);
		}

		sealed class LinkRequest : Java.Lang.Object, Android.Webkit.IWebResourceRequest
		{
			public LinkRequest(string url) { Url = Android.Net.Uri.Parse(url); }
			public Android.Net.Uri Url { get; }
			public string Method => "GET";
			public bool IsForMainFrame => true;
			public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
		}

		static string Shorten(string s, int max) => (s = (s ?? string.Empty).Replace("\n", " ")).Length <= max ? s : s.Substring(0, max) + "…";

		void ListView(ListView list, int depth)
		{
			Line(depth, $"list{Name(list)}{(list.IsRefreshing ? " (refreshing)" : string.Empty)}");
			if (list.Header is View header) Element(header, depth + 1);
			var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			var rows = 0;
			if (list.IsGroupingEnabled)
				for (var g = 0; g < items.Count && rows < MaxRows; g++)
				{
					var group = items.GetGroup(g);
					Line(depth + 1, $"group {Quote(CellText(group.HeaderContent))}");
					for (var i = 0; i < group.Count && rows < MaxRows; i++, rows++) { int gi = g, ii = i; var cell = group[i]; Cell(cell, depth + 2, () => list.NotifyRowTapped(gi, ii, cell)); }
				}
			else
				for (var i = 0; i < items.Count && rows < MaxRows; i++, rows++) { int ii = i; var cell = items[i]; Cell(cell, depth + 1, () => list.NotifyRowTapped(ii, cell)); }
			var total = (list.ItemsSource as ICollection)?.Count ?? items.Count;
			if (total > rows && !list.IsGroupingEnabled) Line(depth + 1, $"({total - rows} more rows)");
			if (rows == 0) Line(depth + 1, "(no rows)");
			if (list.Footer is View footer) Element(footer, depth + 1);
		}

		void Cell(Cell cell, int depth, Action tap)
		{
			if (!cell.IsEnabled && cell is TextCell t0 && string.IsNullOrEmpty(t0.Text)) return;
			var item = new Item { Text = CellText(cell), Tap = tap };
			if (cell is SwitchCell sw) item.Tap = () => sw.On = !sw.On;
			if (cell is EntryCell ec) item.Type = s => ec.Text = s;
			Line(depth, $"{Add(item)} row {Quote(item.Text)}{(cell.ContextActions.Count > 0 ? " (menu: " + string.Join("|", cell.ContextActions.Select(a => a.Text)) + ")" : string.Empty)}");
			// A row's own buttons and fields are tapped and typed into apart from the row.
			if (cell is ViewCell vc && vc.View != null && HasInput(vc.View)) Element(vc.View, depth + 1);
		}

		static bool HasInput(Element element) => !(element is VisualElement v && !v.IsVisible) && (element is Button || element is InputView || element is Switch || element is CheckBox || ((IElementController)element).LogicalChildren.Any(HasInput));

		static string CellText(Cell cell)
		{
			switch (cell)
			{
				case null: return string.Empty;
				case SwitchCell sw: return $"{sw.Text}: {(sw.On ? "on" : "off")}";
				case EntryCell ec: return $"{ec.Label}: {ec.Text}";
				case TextCell tc: return string.IsNullOrEmpty(tc.Detail) ? tc.Text : $"{tc.Text} — {tc.Detail}";
				case ViewCell vc: return string.Join(" | ", Texts(vc.View));
				default: return cell.GetType().Name;
			}
		}

		/// <summary>The visible texts in a view tree (for one-line rows).</summary>
		static IEnumerable<string> Texts(Element element)
		{
			if (element is VisualElement v && (!v.IsVisible || v.Opacity <= 0)) yield break;
			var own = element switch { Label l => l.FormattedText?.ToString() ?? l.Text, Button b => b.Text, Entry e => e.Text, Switch s => s.IsToggled ? "on" : "off", _ => null };
			if (!string.IsNullOrWhiteSpace(own)) yield return own.Replace("\n", " ");
			if (element != null) foreach (var child in ((IElementController)element).LogicalChildren) foreach (var t in Texts(child)) yield return t;
		}

		void Native(AView view, int depth)
		{
			if (view == null || view.Visibility != Android.Views.ViewStates.Visible) return;
			if (view is Android.Widget.Button b) Line(depth, $"{Add(new Item { Text = b.Text, Tap = () => b.PerformClick() })} button {Quote(b.Text)}");
			else if (view is Android.Widget.EditText e) Line(depth, $"{Add(new Item { Text = e.Hint, Type = s => e.Text = s })} entry {Quote(e.Text)}");
			else if (view is Android.Widget.TextView t && !string.IsNullOrWhiteSpace(t.Text)) Line(depth, $"text {Quote(t.Text)}");
			else if (view.Clickable) Line(depth, $"{Add(new Item { Text = view.ContentDescription, Tap = () => view.PerformClick() })} {view.GetType().Name} {view.ContentDescription}");
			if (view is AViewGroup g) for (var i = 0; i < g.ChildCount; i++) Native(g.GetChildAt(i), depth);
		}

		#region What a finger and the keyboard do

		/// <summary>A tap on an element: through its renderer's native view when it has one, else the element's own tap path.</summary>
		static void Click(VisualElement element, Action formsTap)
		{
			// A tap on a disabled element throws here, whereas on a phone a tap on a disabled
			// control has no effect and raises no error.
			if (!element.IsEnabled) throw new InvalidOperationException("it is disabled: nothing happens");
			var control = Platform.GetRenderer(element)?.GetType().GetProperty("Control")?.GetValue(Platform.GetRenderer(element)) as AView;
			if (control == null || !control.PerformClick()) formsTap();
		}

		static void Tapped(View view)
		{
			for (Element e = view; e is View v; e = e.Parent)
				foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) { g.SendTapped(v); return; }
		}

		static void Focus(VisualElement element, bool focused)
		{
			// IsFocused is set directly through its read-only property key, looked up by
			// reflection, whereas on a phone the platform sets it as the native view gains or
			// loses focus. When the key is not found, focus stays as it was.
			var key = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as BindablePropertyKey;
			if (key != null && element.IsFocused != focused) element.SetValue(key, focused);
		}

		/// <summary>A person focuses the field, replaces its text on the keyboard (through the native edit text when rendered), then leaves it.</summary>
		static void Type(VisualElement element, BindableProperty property, string value)
		{
			// Typing into a disabled field throws here, whereas on a phone a disabled field takes
			// no focus and no text, and nothing is raised.
			if (!element.IsEnabled) throw new InvalidOperationException("it is disabled: it takes no text");
			Focus(element, true);
			var renderer = Platform.GetRenderer(element);
			// The whole text is replaced in one assignment, whereas a phone's keyboard enters it
			// key by key. Listeners therefore see the final text in one change rather than one
			// change per key.
			if (renderer?.View is AView v && Find<Android.Widget.EditText>(v).FirstOrDefault() is Android.Widget.EditText edit) edit.Text = value;
			else ((IElementController)element).SetValueFromRenderer(property, value);
			Focus(element, false);
		}

		static void Invoke(object target, string method) =>
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(target, null);

		#endregion
	}
}
