/*
 * Exposes a fixed scale of font sizes as static double properties for Xaml. The sizes rise in
 * steps of 2, from 6 for XXXXS to 26 for XXXXL.
 */
namespace CALBEREL.SoldeTor.UI.Resources
{
    /// <summary>
    /// Centralises font size definitions and makes them accessible in Xaml.
    /// </summary>
    public static class FontSizes
    {
        public static double GarveNixFontSizeXXXXS => 6;
        public static double GarveNixFontSizeXXXS => 8;
        public static double GarveNixFontSizeXXS => 10;
        public static double GarveNixFontSizeXS => 12;
        public static double GarveNixFontSizeS => 14;
        /// <summary>
        /// M sits in the middle of the scale, with five sizes below and five above it.
        /// </summary>
        public static double GarveNixFontSizeM => 16;
        public static double GarveNixFontSizeL => 18;
        public static double GarveNixFontSizeXL => 20;
        public static double GarveNixFontSizeXXL => 22;
        public static double GarveNixFontSizeXXXL => 24;
        public static double GarveNixFontSizeXXXXL => 26;
    }
}
