// Stand-in for Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer: the tabs as a Material bottom navigation whose items select the element's pages.
using System.Collections.Specialized;
using System.ComponentModel;
using global::Android.Content;
using Google.Android.Material.BottomNavigation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TabbedPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(Xamarin.Forms.Platform.Android.ButtonRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(Xamarin.Forms.Platform.Android.EditorRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(Xamarin.Forms.Platform.Android.SearchBarRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(Xamarin.Forms.Platform.Android.TableViewRenderer))]
[assembly: Xamarin.Forms.ExportImageSourceHandler(typeof(Xamarin.Forms.StreamImageSource), typeof(Xamarin.Forms.Platform.Android.StreamImagesourceHandler))]

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	/// <summary>
	/// The tabs are always a bottom navigation showing page titles only, unlike Xamarin.Forms,
	/// whose Android renderer puts them in a top tab strip unless the page's ToolbarPlacement
	/// platform setting is Bottom, and which also shows the pages' icons.
	/// </summary>
	public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
	{
		BottomNavigationView bottomNavigation;

		public TabbedPageRenderer(Context context) : base(context) { }

		public BottomNavigationView BottomNavigationView => bottomNavigation;

		protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
		{
			if (e.OldElement != null) ((INotifyCollectionChanged)e.OldElement.Children).CollectionChanged -= OnChildrenChanged;
			if (e.NewElement != null)
			{
				if (bottomNavigation == null)
				{
					bottomNavigation = new BottomNavigationView(Context);
					bottomNavigation.ItemSelected += (index) => { if (Element != null && index < Element.Children.Count) Element.CurrentPage = Element.Children[index]; };
					AddView(bottomNavigation);
				}
				((INotifyCollectionChanged)e.NewElement.Children).CollectionChanged += OnChildrenChanged;
				BuildItems();
			}
			base.OnElementChanged(e);
		}

		void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildItems();

		void BuildItems()
		{
			bottomNavigation.SetItems(System.Linq.Enumerable.Select(Element.Children, p => p.Title));
			bottomNavigation.SelectedIndex = Element.CurrentPage == null ? 0 : Element.Children.IndexOf(Element.CurrentPage);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == nameof(TabbedPage.CurrentPage) && Element.CurrentPage != null) bottomNavigation.SelectedIndex = Element.Children.IndexOf(Element.CurrentPage);
		}
	}
}
