// Stand-in for Xamarin.Forms.Platform.Android.Platform: creates the registered renderers for the elements of the shown pages and keeps them in step as elements come and go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using global::Android.Content;
using Xamarin.Forms.Internals;
using AView = global::Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class Platform : IDisposable
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		readonly Context context;
		readonly List<Page> modals = new List<Page>();
		readonly global::Android.Widget.FrameLayout root;
		readonly List<Page> shown = new List<Page>();
		bool disposed;

		internal Platform(Context context, Page page)
		{
			this.context = context;
			Page = page;
			root = new global::Android.Widget.FrameLayout(context);
			Attach(page, root);
			global::Android.Host.AndroidHost.Post(UpdateShown);
		}

		public Page Page { get; }
		public AView RootView => root;
		public IReadOnlyList<Page> ModalStack => modals;

		/// <summary>The page a person sees: the top modal page, else the shown page inside the main page's navigation, tabs or flyout.</summary>
		public Page CurrentPage => Visible(modals.LastOrDefault() ?? Page);

		static Page Visible(Page page)
		{
			switch (page)
			{
				case NavigationPage n: return n.CurrentPage == null ? n : Visible(n.CurrentPage);
				case TabbedPage t: return t.CurrentPage == null ? t : Visible(t.CurrentPage);
				case FlyoutPage f: return f.IsPresented ? f.Flyout : Visible(f.Detail);
				default: return page;
			}
		}

		internal void PushModal(Page page) { modals.Add(page); Attach(page, root); global::Android.Host.AndroidHost.Post(UpdateShown); }
		internal void PopModal(Page page) { modals.Remove(page); Detach(page); global::Android.Host.AndroidHost.Post(UpdateShown); }

		/// <summary>As page renderers do when their views come onto and leave the window: the pages now shown (the top page and, within it, the shown page of its navigation, tabs or flyout) appear, the others that were shown disappear.</summary>
		void UpdateShown()
		{
			var now = new List<Page>();
			for (var p = disposed ? null : modals.LastOrDefault() ?? Page; p != null; p = p is NavigationPage n ? n.CurrentPage : p is TabbedPage t ? t.CurrentPage : p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : null) now.Add(p);
			foreach (var p in shown.Except(now).Reverse().ToList()) p.SendDisappearing();
			shown.Clear();
			shown.AddRange(now);
			foreach (var p in now) p.SendAppearing();
		}

		void OnPagePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName is "CurrentPage" or nameof(FlyoutPage.IsPresented) or nameof(FlyoutPage.Detail)) global::Android.Host.AndroidHost.Post(UpdateShown);
		}

		void Attach(Element element, global::Android.Views.ViewGroup parent)
		{
			element.DescendantAdded += OnDescendantAdded;
			element.DescendantRemoved += OnDescendantRemoved;
			CreateTree(element, parent);
		}

		void Detach(Element element)
		{
			element.DescendantAdded -= OnDescendantAdded;
			element.DescendantRemoved -= OnDescendantRemoved;
			DisposeTree(element);
		}

		void OnDescendantAdded(object sender, ElementEventArgs e)
		{
			if (e.Element is VisualElement v && GetRenderer(v) != null) return;
			var parent = ParentView(e.Element);
			CreateTree(e.Element, parent);
		}

		void OnDescendantRemoved(object sender, ElementEventArgs e) => DisposeTree(e.Element);

		global::Android.Views.ViewGroup ParentView(Element element)
		{
			for (var p = element.Parent; p != null; p = p.Parent)
				if (p is VisualElement v && GetRenderer(v)?.View is global::Android.Views.ViewGroup g) return g;
			return root;
		}

		void CreateTree(Element element, global::Android.Views.ViewGroup parent)
		{
			var next = parent;
			if (element is Page page) { page.PropertyChanged -= OnPagePropertyChanged; page.PropertyChanged += OnPagePropertyChanged; }
			// On the platform now (a page sends its alerts and action sheets only then).
			if (element is VisualElement onPlatform) onPlatform.IsPlatformEnabled = true;
			if (element is VisualElement visual && GetRenderer(visual) == null)
			{
				var renderer = CreateRendererWithContext(visual, context);
				if (renderer != null)
				{
					SetRenderer(visual, renderer);
					parent.AddView(renderer.View);
					renderer.SetElement(visual);
					if (renderer.View is global::Android.Views.ViewGroup g) next = g;
				}
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList()) CreateTree(child, next);
		}

		void DisposeTree(Element element)
		{
			foreach (var child in ((IElementController)element).LogicalChildren.ToList()) DisposeTree(child);
			if (element is Page page) page.PropertyChanged -= OnPagePropertyChanged;
			if (element is VisualElement offPlatform) offPlatform.IsPlatformEnabled = false;
			if (element is VisualElement visual && GetRenderer(visual) is IVisualElementRenderer renderer)
			{
				renderers.Remove(visual);
				renderer.View.Parent?.RemoveView(renderer.View);
				renderer.Dispose();
			}
		}

		public static IVisualElementRenderer GetRenderer(VisualElement bindable) => bindable != null && renderers.TryGetValue(bindable, out var r) ? r : null;
		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) { renderers.Remove(bindable); if (value != null) renderers.Add(bindable, value); }

		/// <summary>The renderer registered (by [assembly: ExportRenderer]) for the element's type or its nearest base, null when none is.</summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var type = Registrar.Registered.GetHandlerTypeForObject(element);
			if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
			var ctor = type.GetConstructor(new[] { typeof(Context) });
			return (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { context }) : Activator.CreateInstance(type, true));
		}

		public void Dispose()
		{
			disposed = true;
			UpdateShown();
			foreach (var m in modals.ToList()) Detach(m);
			modals.Clear();
			Detach(Page);
		}
	}
}
