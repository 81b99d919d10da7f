using CALBEREL.SoldeTor.Environment.Contracts;
using CALBEREL.SoldeTor.Base;

namespace CALBEREL.SoldeTor.Environment
{
    /// <summary>
    /// Schriftattribut
    /// </summary>
    public abstract class FontSizeProvider : IFontSizeProvider
    {

        /// <summary>
        /// Null until it is assigned, so it must be set before GetFontSize is called through it.
        /// </summary>
        public static IFontSizeProvider Instance { get; set; }

        /// <summary>
        /// Ruft die Font-Größe ab
        /// </summary>
        public abstract int GetFontSize(GarveNixFontSize garvenixFontSize);
    }
}
