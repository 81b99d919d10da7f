// Stand-in for Xamarin.Forms' Android renderers: each keeps an Android view (its Control) in step with its element, and passes a person's touches back to the element.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using global::Android.Content;
using global::Android.Views;
using AView = global::Android.Views.View;
using AListView = global::Android.Widget.ListView;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
	{
		public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
	}

	public interface IVisualElementRenderer : IDisposable
	{
		VisualElement Element { get; }
		AView View { get; }
		void SetElement(VisualElement element);
		event EventHandler<VisualElementChangedEventArgs> ElementChanged;
	}

	public class FormsViewGroup : global::Android.Views.ViewGroup
	{
		public FormsViewGroup(Context context) : base(context) { }
	}

	public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		AView IVisualElementRenderer.View => this;
		public event EventHandler<VisualElementChangedEventArgs> ElementChanged;
		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChangedTyped;

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChangedHandler;
			Element = element;
			if (element != null) element.PropertyChanged += OnElementPropertyChangedHandler;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
			ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, element));
			if (element != null) UpdateVisibility();
		}

		void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChangedTyped?.Invoke(this, e);

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName) UpdateVisibility();
		}

		void UpdateVisibility() => Visibility = Element.IsVisible ? ViewStates.Visible : ViewStates.Gone;

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChangedHandler;
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			if (control != null) AddView(control);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (Control != null && e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) Control.Enabled = Element.IsEnabled;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (Control != null && e.NewElement != null) Control.Enabled = e.NewElement.IsEnabled;
		}
	}

	public abstract class ViewRenderer : ViewRenderer<View, AView>
	{
		protected ViewRenderer(Context context) : base(context) { }
	}

	public class FormsEditText : global::Android.Widget.EditText
	{
		public FormsEditText(Context context) : base(context) { }
	}

	/// <summary>
	/// Only the text and IsEnabled reach the Android button here; Xamarin.Forms' renderer also
	/// applies fonts, colors, borders and images.
	/// </summary>
	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (Control == null && e.NewElement != null)
			{
				var button = new global::Android.Widget.Button(Context);
				button.Click += (s, a) => ((IButtonController)Element)?.SendClicked();
				SetNativeControl(button);
			}
			if (e.NewElement != null) Control.Text = e.NewElement.Text;
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Button.TextProperty.PropertyName) Control.Text = Element.Text;
		}
	}

	public abstract class EditTextRendererBase<TElement> : ViewRenderer<TElement, FormsEditText> where TElement : View
	{
		protected EditTextRendererBase(Context context) : base(context) { }
		protected abstract BindableProperty TextProperty { get; }
		bool updating;

		protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			if (Control == null && e.NewElement != null)
			{
				var edit = new FormsEditText(Context);
				edit.AfterTextChanged += (s, a) => { if (!updating && Element != null) ((IElementController)Element).SetValueFromRenderer(TextProperty, edit.Text); };
				SetNativeControl(edit);
			}
			if (e.NewElement != null) SyncText();
			base.OnElementChanged(e);
		}

		void SyncText()
		{
			updating = true;
			try { Control.Text = (string)Element.GetValue(TextProperty) ?? string.Empty; }
			finally { updating = false; }
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == TextProperty.PropertyName && Control.Text != ((string)Element.GetValue(TextProperty) ?? string.Empty)) SyncText();
		}
	}

	public class EntryRenderer : EditTextRendererBase<Entry>
	{
		public EntryRenderer(Context context) : base(context) { }
		protected override BindableProperty TextProperty => Entry.TextProperty;
	}

	public class EditorRenderer : EditTextRendererBase<Editor>
	{
		public EditorRenderer(Context context) : base(context) { }
		protected override BindableProperty TextProperty => Editor.TextProperty;
	}

	/// <summary>Android's search view: a query text with the framework's search icon and plate.</summary>
	public class SearchView : global::Android.Widget.LinearLayout
	{
		public SearchView(Context context) : base(context)
		{
			AddView(new global::Android.Widget.ImageView(context) { Id = global::Android.Host.FrameworkIds.SearchMagIcon });
			var plate = new global::Android.Widget.LinearLayout(context) { Id = global::Android.Host.FrameworkIds.SearchPlate };
			plate.AddView(QueryTextView = new global::Android.Widget.EditText(context) { Id = global::Android.Host.FrameworkIds.SearchSrcText });
			AddView(plate);
		}
		public global::Android.Widget.EditText QueryTextView { get; }
		public string Query => QueryTextView.Text;
		/// <summary>
		/// The submit flag is ignored, so no query is ever submitted; Android's SearchView submits
		/// the query when it is true.
		/// </summary>
		public void SetQuery(string query, bool submit) => QueryTextView.Text = query;
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
	{
		public SearchBarRenderer(Context context) : base(context) { }
		bool updating;

		/// <summary>
		/// The element's later Text changes never reach the search view, and no search is raised
		/// here, whereas Xamarin.Forms keeps the query in step and calls the search command on
		/// submit.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
		{
			if (Control == null && e.NewElement != null)
			{
				var view = new SearchView(Context);
				view.QueryTextView.AfterTextChanged += (s, a) => { if (!updating && Element != null) ((IElementController)Element).SetValueFromRenderer(SearchBar.TextProperty, view.Query); };
				SetNativeControl(view);
			}
			if (e.NewElement != null) { updating = true; Control.SetQuery(e.NewElement.Text ?? string.Empty, false); updating = false; }
			base.OnElementChanged(e);
		}
	}

	public class SwipeRefreshLayoutHolder { }

	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
		AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout _refresh;

		public ListViewRenderer(Context context) : base(context) { }

		/// <summary>
		/// The refresh layout is never added to the view and the list gets no adapter, so no items
		/// show and no swipe reaches it; Xamarin.Forms shows the items inside a SwipeRefreshLayout.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			if (Control == null && e.NewElement != null)
			{
				_refresh = new AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout(Context);
				_refresh.Refresh += (s, a) => { if (Element?.RefreshCommand?.CanExecute(null) == true) Element.RefreshCommand.Execute(null); else ((IListViewController)Element)?.SendRefreshing(); };
				SetNativeControl(new AListView(Context));
			}
			base.OnElementChanged(e);
		}
	}

	public class TableViewRenderer : ViewRenderer<TableView, AListView>
	{
		public TableViewRenderer(Context context) : base(context) { }
		public TableViewModelRenderer ModelRenderer { get; private set; }

		protected virtual TableViewModelRenderer GetModelRenderer(AListView listView, TableView view) => new TableViewModelRenderer(Context, listView, view);

		protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
		{
			if (Control == null && e.NewElement != null) SetNativeControl(new AListView(Context));
			if (e.NewElement != null) ModelRenderer = GetModelRenderer(Control, e.NewElement);
			base.OnElementChanged(e);
		}
	}

	/// <summary>The adapter between a table view's sections and the list rows Android shows.</summary>
	public class TableViewModelRenderer : Java.Lang.Object
	{
		readonly TableView view;
		public TableViewModelRenderer(Context context, AListView listView, TableView view) { Context = context; ListView = listView; this.view = view; }
		protected Context Context { get; }
		protected AListView ListView { get; }

		/// <summary>
		/// Rows are only the cells, with no header row for each section, unlike Xamarin.Forms'
		/// adapter; a table with two sections of 3 and 2 cells gives a Count of 5 here.
		/// </summary>
		IEnumerable<Cell> Rows => view.Root.SelectMany(section => section);
		public int Count => Rows.Count();
		protected Cell GetCellForPosition(int position) => Rows.ElementAt(position);

		/// <summary>
		/// A new row and cell view are built on every call and convertView is only passed on, never
		/// reused here.
		/// </summary>
		public virtual AView GetView(int position, AView convertView, global::Android.Views.ViewGroup parent)
		{
			var cell = GetCellForPosition(position);
			var rendererType = Internals.Registrar.Registered.GetHandlerTypeForObject(cell);
			var renderer = rendererType != null && typeof(CellRenderer).IsAssignableFrom(rendererType) ? (CellRenderer)Activator.CreateInstance(rendererType) : CellRenderer.Default(cell);
			var row = new global::Android.Widget.LinearLayout(Context);
			row.AddView(renderer.GetCell(cell, convertView, parent, Context));
			return row;
		}
	}

	public class CellRenderer : IRegisterable
	{
		public AView GetCell(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);
		protected virtual AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) => new BaseCellView(context, item);

		internal static CellRenderer Default(Cell cell) => cell switch
		{
			SwitchCell _ => new SwitchCellRenderer(),
			ImageCell _ => new ImageCellRenderer(),
			TextCell _ => new TextCellRenderer(),
			_ => new CellRenderer()
		};
	}

	/// <summary>A cell's row: an image, then a vertical layout with the main and detail texts.</summary>
	public class BaseCellView : global::Android.Widget.LinearLayout
	{
		public BaseCellView(Context context, Cell cell) : base(context)
		{
			Cell = cell;
			AddView(new global::Android.Widget.ImageView(context));
			var texts = new global::Android.Widget.LinearLayout(context) { Orientation = global::Android.Widget.Orientation.Vertical };
			texts.AddView(MainText = new global::Android.Widget.TextView(context));
			texts.AddView(DetailText = new global::Android.Widget.TextView(context));
			AddView(texts);
			Click += (s, e) => typeof(Cell).GetMethod("OnTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(cell, null);
		}
		public Cell Cell { get; }
		public global::Android.Widget.TextView MainText { get; }
		public global::Android.Widget.TextView DetailText { get; }
		public void SetMainText(string text) => MainText.Text = text;
		public void SetDetailText(string text) => DetailText.Text = text;
	}

	public class SwitchCellView : BaseCellView
	{
		public SwitchCellView(Context context, SwitchCell cell) : base(context, cell)
		{
			Switch = new global::Android.Widget.Switch(context) { Checked = cell.On };
			Switch.Click += (s, e) => { Switch.Toggle(); cell.On = Switch.Checked; };
			AddView(Switch);
			SetMainText(cell.Text);
		}
		public global::Android.Widget.Switch Switch { get; }
	}

	public class TextCellRenderer : CellRenderer
	{
		protected override AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context)
		{
			var view = new BaseCellView(context, item);
			if (item is TextCell t) { view.SetMainText(t.Text); view.SetDetailText(t.Detail); }
			return view;
		}
	}

	/// <summary>
	/// No image is loaded into the row's ImageView, so an image cell shows only its texts, unlike
	/// Xamarin.Forms, which loads the cell's ImageSource.
	/// </summary>
	public class ImageCellRenderer : TextCellRenderer { }

	public class SwitchCellRenderer : CellRenderer
	{
		protected override AView GetCellCore(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) => new SwitchCellView(context, (SwitchCell)item);
	}

	public interface IImageSourceHandler : IRegisterable
	{
		System.Threading.Tasks.Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, System.Threading.CancellationToken cancelationToken = default);
	}

	public sealed class StreamImagesourceHandler : IImageSourceHandler
	{
		public async System.Threading.Tasks.Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, System.Threading.CancellationToken cancelationToken = default)
		{
			if (!(imagesource is StreamImageSource streamsource) || streamsource.Stream == null) return null;
			using var stream = await ((IStreamImageSource)streamsource).GetStreamAsync(cancelationToken).ConfigureAwait(false);
			return stream == null ? null : global::Android.Graphics.BitmapFactory.DecodeStream(stream);
		}
	}
}
