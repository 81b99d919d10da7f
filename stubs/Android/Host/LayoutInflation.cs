// Stand-in "OS": inflates the app's layout XML into views; ids and strings resolve through the app's Resource class.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	public static class LayoutInflation
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly ConcurrentDictionary<string, Type> viewTypes = new ConcurrentDictionary<string, Type>();

		public static View Inflate(Context context, int layoutId)
		{
			var root = XDocument.Load(AppResources.LayoutPath(layoutId)).Root;
			// A merge root is wrapped in a new FrameLayout here, whereas Android's LayoutInflater
			// throws InflateException when a merge layout is inflated without a parent to attach
			// to.
			if (root.Name.LocalName == "merge")
			{
				var group = new FrameLayout(context);
				foreach (var child in root.Elements()) group.AddView(Create(context, child));
				return group;
			}
			return Create(context, root);
		}

		static Type ViewType(string tag) => viewTypes.GetOrAdd(tag, t =>
		{
			var simple = t.Contains('.') ? t.Substring(t.LastIndexOf('.') + 1) : t;
			var candidates = new[] { "Android.Widget." + simple, "Android.Views." + simple, "Android.Webkit." + simple };
			var asm = typeof(View).Assembly;
			foreach (var c in candidates) if (asm.GetType(c) is Type found && typeof(View).IsAssignableFrom(found)) return found;
			return asm.GetTypes().FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract && x.FullName.Equals(t, StringComparison.OrdinalIgnoreCase))
				?? asm.GetTypes().FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract && x.Name == simple);
		});

		static View Create(Context context, XElement e)
		{
			if (e.Name.LocalName == "include")
			{
				var layout = ((string)e.Attribute("layout"))?.Split('/').Last();
				var included = Inflate(context, AppResources.IdOf("layout", layout));
				Apply(context, included, e);
				return included;
			}
			var type = ViewType(e.Name.LocalName);
			View view;
			if (type != null && type.GetConstructor(new[] { typeof(Context) }) != null) view = (View)Activator.CreateInstance(type, context);
			else view = e.HasElements ? new FrameLayout(context) : new View(context);
			Apply(context, view, e);
			if (view is ViewGroup group)
				foreach (var child in e.Elements()) group.AddView(Create(context, child));
			return view;
		}

		static void Apply(Context context, View view, XElement e)
		{
			var id = (string)e.Attribute(android + "id");
			if (id != null && id.Contains('/'))
				view.Id = id.StartsWith("@android:") ? (id.EndsWith("/content") ? Android.Resource.Id.Content : -1) : AppResources.IdOf("id", id.Substring(id.IndexOf('/') + 1));
			switch ((string)e.Attribute(android + "visibility"))
			{
				case "gone": view.Visibility = ViewStates.Gone; break;
				case "invisible": view.Visibility = ViewStates.Invisible; break;
			}
			if (view is TextView text)
			{
				var value = (string)e.Attribute(android + "text");
				if (value != null) text.Text = value.StartsWith("@string/") ? AppResources.GetString(AppResources.IdOf("string", value.Substring(8))) : value;
				var hint = (string)e.Attribute(android + "hint");
				if (hint != null) text.Hint = hint.StartsWith("@string/") ? AppResources.GetString(AppResources.IdOf("string", hint.Substring(8))) : hint;
			}
			if (view is ImageView image && (string)e.Attribute(android + "src") is string src && src.Contains('/'))
			{
				var type = src.Substring(1, src.IndexOf('/') - 1);
				var resId = AppResources.IdOf(type, src.Substring(src.IndexOf('/') + 1));
				if (resId != 0) image.SetImageResource(resId);
			}
			if (view is LinearLayout linear) linear.Orientation = (string)e.Attribute(android + "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			if ((string)e.Attribute(android + "enabled") == "false") view.Enabled = false;
			// Only the leading digits of a size are read, so 16dp becomes 16 pixels with no
			// density scaling, and attributes other than those read above are ignored.
			view.LayoutParameters ??= new ViewGroup.LayoutParams(Dimension((string)e.Attribute(android + "layout_width")), Dimension((string)e.Attribute(android + "layout_height")));
		}

		/// <summary>A layout_width/layout_height value: match_parent, wrap_content (also when absent) or a number of dp/px.</summary>
		static int Dimension(string value) => value switch
		{
			"match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
			null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
			_ => int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : ViewGroup.LayoutParams.WrapContent
		};
	}
}
