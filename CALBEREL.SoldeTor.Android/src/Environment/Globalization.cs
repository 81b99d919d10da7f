using System;
using System.Globalization;

namespace CALBEREL.SoldeTor.Android.Environment
{
    public class Globalization : CALBEREL.SoldeTor.Environment.Globalization
    {
        /// <summary>
        /// Versucht die aktuelle Systemkultur in eine der unterstützten Kulturen umzusetzen.
        /// Falls dies nicht möglich ist, wird die Standardkultur verwendet.
        /// </summary>
        public override CultureInfo CurrentUICulture
        {
            get
            {
                // With no default locale the language is empty, and the fallback culture is used.
                string locale = this.StandardizeLanguage(Java.Util.Locale.Default?.Language ?? string.Empty);
                // Only German, English, French and Italian are turned into a specific culture;
                // every other language gets DefaultUICulture.
                if (locale.StartsWith("de", StringComparison.InvariantCultureIgnoreCase) ||
                    locale.StartsWith("en", StringComparison.InvariantCultureIgnoreCase) ||
                    locale.StartsWith("fr", StringComparison.InvariantCultureIgnoreCase) ||
                    locale.StartsWith("it", StringComparison.InvariantCultureIgnoreCase))
                {
                    return CultureInfo.CreateSpecificCulture(locale);
                }

                return this.DefaultUICulture;
            }
        }
    }
}
