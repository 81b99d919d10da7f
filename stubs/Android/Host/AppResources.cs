// Stand-in "OS": the app's resources, named by its generated Resource class (found by reflection) and read from its Resources folder (values, layouts, drawables, raw).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Host
{
	public static class AppResources
	{
		static readonly Dictionary<int, (string type, string name)> names = new Dictionary<int, (string, string)>();
		static readonly Dictionary<(string type, string name), int> ids = new Dictionary<(string, string), int>();
		static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		static readonly Dictionary<string, string> colors = new Dictionary<string, string>();
		static readonly Dictionary<string, string> bools = new Dictionary<string, string>();

		public static string Directory { get; private set; }
		public static Type ResourceClass { get; private set; }

		/// <summary>Finds the app's Resource class (nested classes Id, Layout, Drawable, …) and reads its values XML.</summary>
		internal static void Load(Assembly app, string directory)
		{
			Directory = directory;
			Type[] types;
			try { types = app.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			ResourceClass = types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Layout") != null) ?? types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
			if (ResourceClass != null)
				foreach (var nested in ResourceClass.GetNestedTypes())
				{
					var type = nested.Name.ToLowerInvariant() switch { "boolean" => "bool", "attribute" => "attr", var n => n };
					foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						var id = (int)field.GetValue(null);
						names[id] = (type, field.Name);
						ids[(type, field.Name)] = id;
					}
				}
			var values = Path.Combine(directory ?? string.Empty, "values");
			if (System.IO.Directory.Exists(values))
				foreach (var file in System.IO.Directory.GetFiles(values, "*.xml"))
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var name = (string)e.Attribute("name");
						if (name == null) continue;
						switch (e.Name.LocalName)
						{
							case "string": strings[name] = e.Value; break;
							case "color": colors[name] = e.Value.Trim(); break;
							case "bool": bools[name] = e.Value.Trim(); break;
						}
					}
		}

		public static (string type, string name)? NameOf(int id) => names.TryGetValue(id, out var n) ? n : ((string, string)?)null;

		public static int GetIdentifier(string name, string defType)
		{
			var type = defType;
			var colon = name.IndexOf(':');
			if (colon >= 0)
			{
				if (name.Substring(0, colon) == "android") return FrameworkIds.Get(name.Substring(name.IndexOf('/') + 1));
				name = name.Substring(colon + 1);
			}
			var slash = name.IndexOf('/');
			if (slash >= 0) { type = name.Substring(0, slash); name = name.Substring(slash + 1); }
			return ids.TryGetValue((type, name), out var id) ? id : 0;
		}

		public static int IdOf(string type, string name) => ids.TryGetValue((type, name), out var id) ? id : 0;

		static string Require(int id, string type)
		{
			var n = NameOf(id);
			if (n == null || n.Value.type != type) throw new Android.Content.Res.Resources.NotFoundException();
			return n.Value.name;
		}

		/// <summary>A string resource; one declared without text (or not at all) reads as empty.</summary>
		public static string GetString(int id) => strings.TryGetValue(Require(id, "string"), out var s) ? Resolve(s, strings) : string.Empty;
		/// <summary>
		/// A color that is declared but has no value, or whose reference is not found, gives black
		/// here, where Android throws Resources.NotFoundException.
		/// </summary>
		public static Android.Graphics.Color GetColor(int id) => colors.TryGetValue(Require(id, "color"), out var c) && Resolve(c, colors) != string.Empty ? Android.Graphics.Color.ParseColor(Resolve(c, colors)) : Android.Graphics.Color.Black;
		public static bool GetBoolean(int id) => bools.TryGetValue(Require(id, "bool"), out var b) && b == "true";

		static string Resolve(string value, Dictionary<string, string> table)
		{
			// References are followed only within the same kind of value and at most eight deep,
			// and one that is not found gives an empty string.
			for (var i = 0; i < 8 && value.StartsWith("@"); i++)
			{
				var name = value.Substring(value.IndexOf('/') + 1);
				if (!table.TryGetValue(name, out value)) return string.Empty;
			}
			return value;
		}

		/// <summary>
		/// The first folder whose name starts with the prefix wins, so qualified folders such as
		/// layout-land are taken in file-system order rather than chosen by device configuration as
		/// Android does.
		/// </summary>
		static string FindFile(string folderPrefix, string name) =>
			System.IO.Directory.Exists(Directory)
				? System.IO.Directory.GetDirectories(Directory, folderPrefix + "*").SelectMany(d => System.IO.Directory.GetFiles(d, name + ".*")).FirstOrDefault()
				: null;

		public static string LayoutPath(int id) => FindFile("layout", Require(id, "layout")) ?? throw new Android.Content.Res.Resources.NotFoundException();
		public static Stream OpenRaw(int id) => File.OpenRead(FindFile("raw", Require(id, "raw")) ?? throw new Android.Content.Res.Resources.NotFoundException());
		/// <summary>Whether a drawable resource is a shape (an XML &lt;shape&gt;, inflated as a GradientDrawable).</summary>
		public static bool IsShape(int id)
		{
			var n = NameOf(id);
			var path = n == null ? null : FindFile(n.Value.type, n.Value.name);
			return path != null && path.EndsWith(".xml") && XDocument.Load(path).Root.Name.LocalName == "shape";
		}

		public static Stream OpenDrawable(int id)
		{
			var n = NameOf(id);
			if (n == null) return null;
			var path = FindFile(n.Value.type, n.Value.name);
			return path == null ? null : File.OpenRead(path);
		}
	}
}
