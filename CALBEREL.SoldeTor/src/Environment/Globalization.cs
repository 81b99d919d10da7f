/*
 * Serves as the base for platform globalization services. Subclasses supply the current UI
 * culture, while the base fixes en-US as the default culture. A static, settable Instance holds
 * the shared implementation.
 */
using System;
using System.Globalization;

namespace CALBEREL.SoldeTor.Environment
{
    public abstract class Globalization : IGlobalization
    {
        #region Properties
        public abstract CultureInfo CurrentUICulture
        { get; }

        public CultureInfo DefaultUICulture { get; private set; }

        public static IGlobalization Instance { get; set; }
        #endregion

        #region Methods
        public Globalization()
        {
            DefaultUICulture = CultureInfo.CreateSpecificCulture("en-US");
        }

        /// <summary>
        /// Matches by prefix and ignores case, so "de-CH" or "DE" become "de". Other values, such
        /// as "es-ES", come back unchanged. A null language throws on StartsWith.
        /// </summary>
        protected string StandardizeLanguage(string language)
        {
            if (language.StartsWith("de", StringComparison.InvariantCultureIgnoreCase)) return "de";
            if (language.StartsWith("en", StringComparison.InvariantCultureIgnoreCase)) return "en";
            if (language.StartsWith("fr", StringComparison.InvariantCultureIgnoreCase)) return "fr";
            if (language.StartsWith("it", StringComparison.InvariantCultureIgnoreCase)) return "it";

            return language;
        }
        #endregion
    }
}
