// Stand-in for Java.Util: the default locale (from .NET's current culture) and the enumeration interface.
using System.Collections.Generic;
using System.Globalization;

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		readonly CultureInfo culture;
		Locale(CultureInfo culture) { this.culture = culture; }
		public static Locale Default => new Locale(CultureInfo.CurrentUICulture);
		public string Language => culture.TwoLetterISOLanguageName;
		public string Country => culture.Name.Contains("-") ? culture.Name.Substring(culture.Name.IndexOf('-') + 1) : string.Empty;
		public override string ToString() => culture.Name.Replace('-', '_');
	}

	public interface IEnumeration : System.IDisposable
	{
		bool HasMoreElements { get; }
		Java.Lang.Object NextElement();
	}

	/// <summary>An enumeration over a list, as the Java collections hand them out.</summary>
	public sealed class ListEnumeration : Java.Lang.Object, IEnumeration
	{
		readonly IList<Java.Lang.Object> items;
		int index;
		public ListEnumeration(IList<Java.Lang.Object> items) { this.items = items; }
		public bool HasMoreElements => index < items.Count;
		public Java.Lang.Object NextElement() => items[index++];
	}
}
