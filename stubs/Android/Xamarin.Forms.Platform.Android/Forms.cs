// Stand-in for Xamarin.Forms' Android platform: Forms.Init sets the platform services (main looper, timers, named sizes) and registers renderers, dependencies and the deserializer that keeps Application.Properties in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using global::Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }
		public static global::Android.Content.Context Context { get; private set; }

		public static void Init(global::Android.Content.Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
			// The idiom is always Phone here, while Xamarin.Forms picks Tablet when the smallest
			// screen width is at least 600 dp.
			Device.SetIdiom(TargetIdiom.Phone);
			Device.Info = new Platform.Android.AndroidDeviceInfo();
			DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
			DependencyService.Register<IDeserializer, Platform.Android.Deserializer>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
			IsInitialized = true;
		}

		public static void SetFlags(params string[] flags) => Device.SetFlags(flags);
	}
}

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>Xamarin.Forms' services on the stand-in phone: the main looper is the UI thread.</summary>
	public sealed class AndroidPlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// Always Light here, whatever the phone's night mode, unlike Xamarin.Forms, which reads
		/// the theme from the UI mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);
		public Ticker CreateTicker() => new LooperTicker();

		public Assembly[] GetAssemblies()
		{
			var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
			var platform = typeof(AndroidPlatformServices).Assembly;
			all.Remove(platform);
			all.Insert(0, platform);
			return all.ToArray();
		}

		public string GetHash(string input) => Hash(input, SHA256.Create());
		public string GetMD5Hash(string input) => Hash(input, MD5.Create());
		static string Hash(string input, HashAlgorithm algorithm) { using (algorithm) return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2"))); }

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
			NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24,
			_ => 14
		};

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using var client = new System.Net.Http.HttpClient();
			var response = await client.GetAsync(uri, cancellationToken);
			return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(global::Android.Host.AndroidHost.DataDirectory, "files", ".config"));

		public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(global::Android.Content.ActivityFlags.NewTask));

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			var handler = new Handler(Looper.MainLooper);
			void Tick() { if (callback()) handler.PostDelayed(Tick, (long)interval.TotalMilliseconds); }
			handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
		}

		public void QuitApplication() => global::Android.Host.AndroidHost.Quit();

		/// <summary>
		/// Sizes are estimated, not measured by a renderer as in Xamarin.Forms: for a Label with
		/// text "a\nbc" and no font size, the height is 2 lines × 14 × 1.2 = 33.6 and the width is
		/// 4 characters × 14 × 0.5 = 28, capped by the width constraint. Any other view gets a
		/// height of 40 and a width of at most 100, and an infinite constraint also gives a width
		/// of 100.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var height = view is Label l ? Math.Max(1, (l.Text ?? string.Empty).Split('\n').Length) * (l.FontSize > 0 ? l.FontSize : 14) * 1.2 : 40;
			var width = view is Label l2 ? Math.Min(widthConstraint, (l2.Text?.Length ?? 0) * (l2.FontSize > 0 ? l2.FontSize : 14) * 0.5) : Math.Min(widthConstraint, 100);
			if (double.IsInfinity(width)) width = 100;
			return new SizeRequest(new Size(width, height));
		}

		sealed class LooperTicker : Ticker
		{
			Timer timer;
			/// <summary>
			/// Ticks come every 16 ms from a thread timer that posts to the main looper, rather
			/// than from the display's frames as with Xamarin.Forms' Android ticker.
			/// </summary>
			protected override void EnableTimer() => timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals()), null, 16, 16);
			protected override void DisableTimer() { timer?.Dispose(); timer = null; }
		}

		sealed class IsolatedStorage : IIsolatedStorageFile
		{
			readonly string root;
			public IsolatedStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
			string P(string path) => Path.Combine(root, path);
			public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
		}
	}

	/// <summary>Application.Properties as a file in the app's data folder (Forms' PropertyStore.forms, a DataContract dictionary), read at the first use and written on each save.</summary>
	public sealed class Deserializer : IDeserializer
	{
		static string FilePath => Path.Combine(global::Android.Host.AndroidHost.DataDirectory, "files", ".config", "PropertyStore.forms");
		static readonly System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Dictionary<string, object>));

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			if (!File.Exists(FilePath)) return Task.FromResult<IDictionary<string, object>>(null);
			using var stream = File.OpenRead(FilePath);
			return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			lock (serializer)
			{
				using (var stream = File.Create(FilePath + ".tmp")) serializer.WriteObject(stream, new Dictionary<string, object>(properties));
				File.Move(FilePath + ".tmp", FilePath, true);
			}
			return Task.CompletedTask;
		}
	}

	public sealed class AndroidDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(global::Android.Host.AndroidHost.Resources.DisplayMetrics.WidthPixels, global::Android.Host.AndroidHost.Resources.DisplayMetrics.HeightPixels);
		public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
		public override double ScalingFactor => global::Android.Host.AndroidHost.Resources.DisplayMetrics.Density;
	}

	public sealed class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var dictionary = new ResourceDictionary();
			// Each system style is an empty Label style here, whereas Xamarin.Forms fills these
			// styles with font size and color from Android's text appearances.
			foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
				dictionary[key] = new Style(typeof(Label));
			return dictionary;
		}
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			self.IsDefault ? global::Android.Graphics.Color.Black : new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
		public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor) => self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
		public static Color ToColor(this global::Android.Graphics.Color color) => Color.FromRgba(color.R, color.G, color.B, color.A);
	}

	public static class ContextExtensions
	{
		public static double FromPixels(this global::Android.Content.Context context, double pixels) => pixels / context.Resources.DisplayMetrics.Density;
		public static float ToPixels(this global::Android.Content.Context context, double dp) => (float)(dp * context.Resources.DisplayMetrics.Density);
	}
}
