using System;
using System.Linq;

namespace CALBEREL.SoldeTor.Environment
{
	/// <summary>
	/// Specifies device clipboard functionality that is independent from a platform specific. 
	/// </summary>
	public interface IClipboard
	{
		/// <summary>
		/// Gibt an, ob eine Zeichenkette im Clipboard ist.
		/// </summary>
		bool HasStrings { get; }

		/// <summary>
		/// Gibt an, ob Bilder im Clipboard sind.
		/// </summary>
		bool HasImages { get; }

		/// <summary>
		/// Die im Clipboard eingefügte Zeichenkette.
		/// </summary>
		string String { get; set; }

		/// <summary>
		/// Der Bildstrom aus dem Clipboard.
		/// </summary>
		System.IO.Stream Image { get; set; }
	}
}
