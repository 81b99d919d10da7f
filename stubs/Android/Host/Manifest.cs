// Stand-in "OS": the app's manifest, merged from its component attributes ([Activity], [Service], [BroadcastReceiver], [IntentFilter]) and its AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Host
{
	public sealed class ComponentFilter
	{
		public List<string> Actions { get; } = new List<string>();
		public List<string> Categories { get; } = new List<string>();
		public List<string> MimeTypes { get; } = new List<string>();
		public List<string> Schemes { get; } = new List<string>();

		public bool Matches(Intent intent, bool forActivity)
		{
			// An intent with no action never matches in this stub. Android instead lets an intent
			// without an action pass the action test whenever the filter lists at least one
			// action.
			if (intent.Action == null || !Actions.Contains(intent.Action)) return false;
			var categories = intent.Categories ?? new List<string>();
			if (categories.Any(c => !Categories.Contains(c))) return false;
			if (forActivity && intent.Action != Intent.ActionMain && !Categories.Contains(Intent.CategoryDefault) && categories.Count == 0) return false;
			if (MimeTypes.Count > 0 && (intent.Type == null || !MimeTypes.Any(m => m == intent.Type || (m.EndsWith("/*") && intent.Type.StartsWith(m.Substring(0, m.Length - 1)))))) return false;
			if (MimeTypes.Count == 0 && intent.Type != null) return false;
			if (Schemes.Count > 0 && (intent.Data == null || !Schemes.Contains(intent.Data.Scheme))) return false;
			// A filter with no data and no types still accepts an intent whose data uses the
			// package scheme. Android's data test rejects any intent that carries a URI against
			// such a filter.
			if (Schemes.Count == 0 && MimeTypes.Count == 0 && intent.Data != null && intent.Data.Scheme != "package") return false;
			return true;
		}
	}

	public sealed class ComponentInfo
	{
		public Type Type { get; set; }
		public string Name { get; set; }
		public ActivityAttribute Attribute { get; set; }
		public List<ComponentFilter> Filters { get; } = new List<ComponentFilter>();
	}

	public sealed class Manifest
	{
		public string Package { get; }
		public string VersionName { get; }
		public int? VersionCode { get; }
		public List<string> Permissions { get; } = new List<string>();
		public List<ComponentInfo> Activities { get; } = new List<ComponentInfo>();
		public List<ComponentInfo> Services { get; } = new List<ComponentInfo>();
		public List<ComponentInfo> Receivers { get; } = new List<ComponentInfo>();
		/// <summary>FileProvider authorities declared in the manifest.</summary>
		public List<string> Authorities { get; } = new List<string>();

		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		public Manifest(string path, Assembly app)
		{
			Type[] types;
			try { types = app.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			foreach (var type in types.Where(t => !t.IsAbstract))
			{
				if (typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a)
					Activities.Add(Info(type, a.Name, a));
				else if (typeof(Service).IsAssignableFrom(type) && type.GetCustomAttribute<ServiceAttribute>() is ServiceAttribute s)
					Services.Add(Info(type, s.Name, null));
				else if (typeof(BroadcastReceiver).IsAssignableFrom(type) && type.GetCustomAttribute<BroadcastReceiverAttribute>() is BroadcastReceiverAttribute r)
					Receivers.Add(Info(type, r.Name, null));
			}

			if (path == null) return;
			var root = XDocument.Load(path).Root;
			Package = (string)root.Attribute("package");
			VersionName = (string)root.Attribute(android + "versionName");
			VersionCode = int.TryParse((string)root.Attribute(android + "versionCode"), out var code) ? code : (int?)null;
			Permissions.AddRange(root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).Where(n => n != null));
			var application = root.Element("application");
			if (application == null) return;
			Authorities.AddRange(application.Elements("provider").Select(e => (string)e.Attribute(android + "authorities")).Where(n => n != null));
			foreach (var (element, list) in new[] { ("activity", Activities), ("service", Services), ("receiver", Receivers) })
				foreach (var e in application.Elements(element))
				{
					var name = (string)e.Attribute(android + "name");
					var info = list.FirstOrDefault(i => i.Name == name || i.Type.FullName == name || (name != null && name.StartsWith(".") && i.Type.FullName.EndsWith(name)));
					if (info == null) continue;
					foreach (var f in e.Elements("intent-filter"))
					{
						var filter = new ComponentFilter();
						filter.Actions.AddRange(f.Elements("action").Select(x => (string)x.Attribute(android + "name")));
						filter.Categories.AddRange(f.Elements("category").Select(x => (string)x.Attribute(android + "name")));
						filter.MimeTypes.AddRange(f.Elements("data").Select(x => (string)x.Attribute(android + "mimeType")).Where(x => x != null));
						filter.Schemes.AddRange(f.Elements("data").Select(x => (string)x.Attribute(android + "scheme")).Where(x => x != null));
						info.Filters.Add(filter);
					}
				}
		}

		static ComponentInfo Info(Type type, string name, ActivityAttribute attribute)
		{
			var info = new ComponentInfo { Type = type, Name = name ?? type.FullName, Attribute = attribute };
			foreach (var f in type.GetCustomAttributes<IntentFilterAttribute>())
			{
				var filter = new ComponentFilter();
				filter.Actions.AddRange(f.Actions ?? new string[0]);
				filter.Categories.AddRange(f.Categories ?? new string[0]);
				if (f.DataMimeType != null) filter.MimeTypes.Add(f.DataMimeType);
				filter.MimeTypes.AddRange(f.DataMimeTypes ?? new string[0]);
				if (f.DataScheme != null) filter.Schemes.Add(f.DataScheme);
				info.Filters.Add(filter);
			}
			return info;
		}
	}
}
