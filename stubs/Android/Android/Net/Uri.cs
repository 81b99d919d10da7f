// Stand-in for Android.Net.Uri: an immutable URI reference with Android's parsing (opaque "mailto:", "tel:" and hierarchical forms).
using System;

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;
		Uri(string text) { this.text = text ?? string.Empty; }

		public static readonly Uri Empty = new Uri(string.Empty);
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));
		public static string Encode(string s) => System.Uri.EscapeDataString(s ?? string.Empty);
		public static string Decode(string s) => System.Uri.UnescapeDataString(s ?? string.Empty);

		public string Scheme { get { var i = text.IndexOf(':'); return i > 0 && text.IndexOf('/') is int s && (s < 0 || s > i) ? text.Substring(0, i) : null; } }
		string Rest => Scheme == null ? text : text.Substring(Scheme.Length + 1);
		public bool IsHierarchical => Rest.StartsWith("/");
		public bool IsOpaque => !IsHierarchical;
		public string SchemeSpecificPart { get { var r = Rest; var h = r.IndexOf('#'); return Decode(h >= 0 ? r.Substring(0, h) : r); } }
		public string Authority { get { var r = Rest; if (!r.StartsWith("//")) return null; r = r.Substring(2); var end = r.IndexOfAny(new[] { '/', '?', '#' }); return end < 0 ? r : r.Substring(0, end); } }
		public string Host { get { var a = Authority; if (a == null) return null; var at = a.LastIndexOf('@'); if (at >= 0) a = a.Substring(at + 1); var c = a.LastIndexOf(':'); return c >= 0 && !a.EndsWith("]") ? a.Substring(0, c) : a; } }
		public string Path
		{
			get
			{
				if (!IsHierarchical && Scheme != null) return null;
				var r = Rest;
				if (r.StartsWith("//")) { var p = r.IndexOfAny(new[] { '/', '?', '#' }, 2); r = p < 0 ? string.Empty : r.Substring(p); }
				var end = r.IndexOfAny(new[] { '?', '#' });
				return Decode(end < 0 ? r : r.Substring(0, end));
			}
		}
		public string Query { get { var q = text.IndexOf('?'); if (q < 0) return null; var h = text.IndexOf('#', q); return Decode(h < 0 ? text.Substring(q + 1) : text.Substring(q + 1, h - q - 1)); } }
		public string Fragment { get { var h = text.IndexOf('#'); return h < 0 ? null : Decode(text.Substring(h + 1)); } }
		public string LastPathSegment { get { var p = Path; if (string.IsNullOrEmpty(p)) return null; var s = p.TrimEnd('/'); return s.Substring(s.LastIndexOf('/') + 1); } }
		/// <summary>
		/// This stub splits the query after it is already decoded and keeps '+' as it is, so an
		/// escaped '&amp;' or '=' inside a value splits it here. Android instead decodes each value
		/// on its own and turns '+' into a space.
		/// </summary>
		public string GetQueryParameter(string key)
		{
			var q = Query;
			if (q == null) return null;
			foreach (var part in q.Split('&'))
			{
				var eq = part.IndexOf('=');
				if ((eq < 0 ? part : part.Substring(0, eq)) == key) return eq < 0 ? string.Empty : part.Substring(eq + 1);
			}
			return null;
		}

		public override string ToString() => text;
		public override bool Equals(object obj) => obj is Uri u && u.text == text;
		public override int GetHashCode() => text.GetHashCode();
	}
}
