/*
 * Maps the app's named font sizes to integer sizes for Android. XtraSmall through Largest12 take
 * base values rising by 2 from 8 to 26, each minus 2, so results run from 6 to 24. Largest14
 * returns 26 with no offset, and any unlisted value falls back to 16.
 */
using System;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class FontSizeProvider : CALBEREL.SoldeTor.Environment.FontSizeProvider
    {
        public override int GetFontSize(Base.GarveNixFontSize garvenixFontSize)
        {
            switch (garvenixFontSize)
            {
                case Base.GarveNixFontSize.XtraSmall:
                    return 8 - 2;

                case Base.GarveNixFontSize.Small:
                    return 10 - 2;

                case Base.GarveNixFontSize.Medium:
                    return 12 - 2;

                case Base.GarveNixFontSize.Large:
                    return 14 - 2;

                case Base.GarveNixFontSize.XtraLarge:
                    return 16 - 2;

                case Base.GarveNixFontSize.Larger:
                    return 18 - 2;

                case Base.GarveNixFontSize.Larger8:
                    return 20 - 2;

                case Base.GarveNixFontSize.Largest:
                    return 22 - 2;

                case Base.GarveNixFontSize.Largest10:
                    return 24 - 2;

                case Base.GarveNixFontSize.Largest12:
                    return 26 - 2;

                case Base.GarveNixFontSize.Largest14:
                    // Continues the step of 2 above Largest12's 24.
                    return 26;

                default:
                    // The fallback of 16 equals the value for Larger.
                    return 14 + 2;
            }
        }
    }
}
