// Stand-in for Google.Android.Material.BottomNavigation: a bottom navigation bar with one item view per tab (icon, large and small label).
using System;
using System.Collections.Generic;
using global::Android.Content;
using global::Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
	public class BottomNavigationView : FrameLayout
	{
		readonly BottomNavigationMenuView menu;
		public BottomNavigationView(Context context) : base(context) { AddView(menu = new BottomNavigationMenuView(context)); }
		public int LabelVisibilityMode { get; set; }
		public bool ItemHorizontalTranslationEnabled { get; set; }
		public int SelectedIndex { get => menu.SelectedIndex; set => menu.SelectedIndex = value; }
		internal event Action<int> ItemSelected;
		internal void SetItems(IEnumerable<string> titles)
		{
			menu.RemoveAllViews();
			var index = 0;
			foreach (var title in titles)
			{
				var i = index++;
				var item = new BottomNavigationItemView(Context, title);
				item.Click += (s, e) => { menu.SelectedIndex = i; ItemSelected?.Invoke(i); };
				menu.AddView(item);
			}
		}
		public void SetShiftingMode(bool enable, bool enableItem) { ItemHorizontalTranslationEnabled = enable; }
	}

	public class BottomNavigationMenuView : FrameLayout
	{
		public BottomNavigationMenuView(Context context) : base(context) { }
		public int SelectedIndex { get; set; }
		public int LabelVisibilityMode { get; set; }
		public bool ItemHorizontalTranslationEnabled { get; set; }
		/// <summary>
		/// Does nothing in this stub, while Material rebuilds the item views from the menu.
		/// </summary>
		public void UpdateMenuView() { }
	}

	public class BottomNavigationItemView : FrameLayout
	{
		public BottomNavigationItemView(Context context) : this(context, string.Empty) { }
		public BottomNavigationItemView(Context context, string title) : base(context)
		{
			AddView(new ImageView(context));
			var labels = new LinearLayout(context);
			labels.AddView(new TextView(context) { Id = global::Android.Host.AppResources.IdOf("id", "smallLabel"), Text = title });
			labels.AddView(new TextView(context) { Id = global::Android.Host.AppResources.IdOf("id", "largeLabel"), Text = title });
			AddView(labels);
			Title = title;
		}
		public string Title { get; }
		public bool Shifting { get; private set; }
		public void SetShifting(bool shifting) => Shifting = shifting;
		public int LabelVisibilityMode { get; set; }
		/// <summary>
		/// Only sets Selected here, while Material's item view also updates its icon and label
		/// states.
		/// </summary>
		public void SetChecked(bool @checked) => Selected = @checked;
	}
}
