// Stand-in for Android.Content.Res.Resources: values and names of the app's resources, read from its Resources folder.
using Android.Util;

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		public float FontScale { get; set; } = 1f;
		public int UiMode { get; set; } = 0x11;
		public int DensityDpi { get; set; } = 420;
		public Java.Util.Locale Locale => Java.Util.Locale.Default;
	}

	public class Resources : Java.Lang.Object
	{
		public static Resources System => Android.Host.AndroidHost.Resources;
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		/// <summary>The id of a resource by name ("type/name" or "package:type/name"), 0 when unknown.</summary>
		public int GetIdentifier(string name, string defType, string defPackage) => Android.Host.AppResources.GetIdentifier(name, defType);
		public string GetResourceEntryName(int resid) => Android.Host.AppResources.NameOf(resid)?.name ?? throw new NotFoundException();
		public string GetResourceName(int resid) { var n = Android.Host.AppResources.NameOf(resid) ?? throw new NotFoundException(); return Android.Host.AndroidHost.PackageName + ":" + n.type + "/" + n.name; }
		public string GetString(int id) => Android.Host.AppResources.GetString(id);
		public string GetText(int id) => Android.Host.AppResources.GetString(id);
		public Android.Graphics.Color GetColor(int id) => Android.Host.AppResources.GetColor(id);
		/// <summary>
		/// The theme is ignored, unlike Android, which resolves themed colours with it.
		/// </summary>
		public Android.Graphics.Color GetColor(int id, Theme theme) => Android.Host.AppResources.GetColor(id);
		public bool GetBoolean(int id) => Android.Host.AppResources.GetBoolean(id);
		/// <summary>
		/// A shape resource gives a blank GradientDrawable, with none of its XML applied, where
		/// Android inflates the shape as defined.
		/// </summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Android.Host.AppResources.IsShape(id) ? new Android.Graphics.Drawables.GradientDrawable() : new Android.Graphics.Drawables.ResourceDrawable(id);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
		public System.IO.Stream OpenRawResource(int id) => Android.Host.AppResources.OpenRaw(id);

		public class Theme : Java.Lang.Object { }

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException() { }
		}
	}
}
