// Stand-in for Android.Provider: the media store (images saved into the stand-in's content folder) and the system settings the app reads.
using Android.Content;

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class MediaColumns
		{
			public const string DisplayName = "_display_name";
			public const string MimeType = "mime_type";
			public const string RelativePath = "relative_path";
			public const string IsPending = "is_pending";
		}

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

				public static string InsertImage(ContentResolver cr, Android.Graphics.Bitmap source, string title, string description)
				{
					var values = new ContentValues();
					values.Put(MediaColumns.DisplayName, title);
					values.Put(MediaColumns.MimeType, "image/jpeg");
					var uri = cr.Insert(ExternalContentUri, values);
					using (var stream = cr.OpenOutputStream(uri)) source.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
					return uri.ToString();
				}
			}
		}
	}

	public static class Settings
	{
		public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
		public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
		public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

		public static bool CanDrawOverlays(Context context) => Android.Host.AndroidHost.CanDrawOverlays;

		public static class System
		{
			public const string FontScale = "font_scale";
			/// <summary>
			/// Any name other than FontScale gives def and the resolver is never read, unlike
			/// Android, which returns the stored setting.
			/// </summary>
			public static float GetFloat(ContentResolver cr, string name, float def) => name == FontScale ? Android.Host.AndroidHost.Resources.Configuration.FontScale : def;
		}
	}
}
