/*
 * Supplies the app's colour palette as static read-only Color properties that Xaml can bind to.
 * Each property is rebuilt on every read, from a hex string, an RGBA call or another property of
 * this class. Many entries return another entry, such as Accent, NonAccent, BarBackground, BarText
 * and PageBackground, so changing one of these base values also changes every colour that reads
 * it. Because they are properties and not fields, a property can read one declared further down
 * without depending on declaration order.
 */
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Resources
{
    /// <summary>
    /// Centralises colour definitions and makes them accessible in Xaml.
    /// </summary>
    public static class Colors
    {
        #region Dark theme

        /// <summary>
        /// Six hex digits give a fully opaque colour. SoftPhoneBackground returns this value, so
        /// changing it also recolours the softphone background.
        /// </summary>
        public static Color DarkThemeBack => Color.FromHex("383A3E");
        #endregion

        #region General & Fonts

        public static Color SoftphoneInfoColor => Color.FromHex("DADADA");
        public static Color SoftphonekeypadletterColor => Color.FromHex("888888");

        public static Color softphoneNumberBackground => Color.FromHex("DCDCDC");
        /// <summary>
        /// With eight hex digits, Xamarin.Forms reads the first pair as alpha, so 4D (77 of 255)
        /// makes this line about 30% opaque over the D4D4D4 grey.
        /// </summary>
        public static Color softphoneNumberLine => Color.FromHex("4DD4D4D4");

        public static Color SoftphoneTimerColor => Color.FromHex("A9A8A8");
        #endregion

        #region Colors

        /// <summary>
        /// ButtonBackground and ButtonLightForeground both return this value, so changing the
        /// accent recolours both.
        /// </summary>
        public static Color Accent => Color.FromHex("63ade4");

        public static Color BadgeBackground => Color.FromHex("e5575e");
        public static Color IOSBadgeBackground => Color.FromHex("FF3831");
        public static Color BadgeForeground => Color.FromHex("ffffff");

        public static Color BarBackground => Color.FromHex("383a3f");
        public static Color BarText => Color.FromHex("c7c7c7");

        public static Color SoftPhoneBackground => DarkThemeBack;
        #endregion

        #region Buttons

        public static Color ButtonBackground => Accent;
        public static Color ButtonBackgroundDisabled => NonAccent;
        public static Color ButtonConnectBackgroundDisabled => Color.FromHex("e6e5ea");
        public static Color ButtonForeground => Color.FromHex("ffffff");
        public static Color ButtonForegroundDisabled => Color.FromHex("808080");

        public static Color ButtonDarkBackground => Color.Transparent;
        /// <summary>
        /// Reads this class's own Transparent property, which wraps Color.Transparent, so the
        /// result matches the line above.
        /// </summary>
        public static Color ButtonDarkBackgroundDisabled => Transparent;
        public static Color ButtonDarkForeground => BarText;
        /// <summary>
        /// MultiplyAlpha scales the existing alpha and keeps the channels, so the opaque c7c7c7
        /// BarText (alpha 1) comes out at alpha 0.5.
        /// </summary>
        public static Color ButtonDarkForegroundDisabled => BarText.MultiplyAlpha(0.5);

        public static Color ButtonLightBackground => Color.Transparent;
        /// <summary>
        /// Xamarin.Forms Color components are doubles from 0 to 1, so this overload keeps the page
        /// colour unchanged (f5 is 245/255, about 0.96 per channel) and only lowers opacity to 0.9.
        /// </summary>
        public static Color ButtonLightOverlayBackground => Color.FromRgba(PageBackground.R, PageBackground.G, PageBackground.B, 0.9);
        public static Color ButtonLightBackgroundDisabled => Transparent;
        public static Color ButtonLightForeground => Accent;
        public static Color ButtonLightForegroundDisabled => NonAccent;

        #region Dialpad

        public static Color DialpadButtonDeleteForeground => Color.FromHex("8C8C8C");

        public static Color DialpadButtonDialBackground => Color.FromHex("66CA4C");
        public static Color DialpadButtonDialPressedBackground => Color.FromHex("57AB41");
        public static Color DialpadButtonDialForeground => Color.White;

        public static Color DialpadButtonDigitBackground => Color.White;
        public static Color DialpadButtonDigitForeground => Text;
        public static Color DialpadButtonDigitHighlight => Color.DarkSlateGray;
        
        public static Color DialpadButtonHangupBackground => Color.FromHex("BF625F");
        public static Color DialpadButtonHangupPressedBackground => Color.FromHex("A65552");

        public static Color ManageButtonBackground => Color.FromHex("2A2C2F");
        public static Color ManageButtonPressedBackground => Color.FromHex("212324");

        public static Color DialpadButtonHangupForeground => Color.White;
        #endregion

        public static Color ButtonLightBlue => Color.FromHex("74ABDF");
        #endregion

        #region Grids

        public static Color GridDark => BarBackground;
        public static Color GridLight => NonAccent;
        #endregion

        #region Input

        public static Color InputBackground => Color.FromHex("ffffff");
        public static Color InputBackgroundDisabled => NonAccent;
        public static Color InputHint => NonAccent;
        #endregion

        #region Network status

        public static Color NetworkStatusConnected => Color.FromHex("c8ccc8");
        public static Color NetworkStatusConnectedDark => BarBackground;
        public static Color NetworkStatusConnecting => Color.FromHex("e5575e");
        #endregion

        #region Lists

        /// <summary>
        /// A shared grey that the disabled button and input colours, GridLight and InputHint all
        /// return, so editing it changes every one of them.
        /// </summary>
        public static Color NonAccent => Color.FromHex("d3d3d3");
        public static Color ListItemBackground => Color.FromHex("FAFAFA");
        /// <summary>
        /// This integer overload takes 0 to 255 per channel, so alpha 150 gives white at about 59%
        /// opacity.
        /// </summary>
        public static Color ListItemDisabledBackground => Color.FromRgba(255, 255, 255, 150);
        public static Color ListItemSelectedBackground => Color.FromHex("D2E1EF");
        #endregion

        #region CallForwarding

        public static Color CallForwardingEntryPlaceholderColor => Color.FromHex("787777");
        #endregion

        #region Consultation

        public static Color ConsultationContactBackground => Color.FromHex("47494F");
        public static Color ConsultationContactTitle => Color.FromHex("F1F1F1");
        public static Color ConsultationContactDescription => Color.FromHex("F2F2F2");

        public static Color ConsultationContactStatusOnline => Color.FromHex("2ECD32");
        public static Color ConsultationContactStatusBusy => Color.FromHex("BF625F");
        public static Color ConsultationContactStatusOffline => Color.FromHex("BF625F");

        public static Color ConsultationSearchTitle => Color.FromHex("FFFFFF");
        public static Color ConsultationSearchPlaceholder => Color.FromHex("BEBEBE");

        public static Color ConsultationContactDetailHorizontalLine => Color.FromHex("575757");
        public static Color ConsultationContactDetailTitle => Color.FromHex("cfcfcf");
        #endregion

        #region Settings

        public static Color ListSeparator => Color.FromHex("E1E1E1");
        public static Color PageBackground => Color.FromHex("f5f5f5");
        public static Color PageBackgroundDark => BarBackground;
        public static Color PageBackgroundDarker => BarText;
        public static Color PageBackgroundEasterEgg => Color.FromHex("4fbfcb");

        public static Color Text => Color.FromHex("2f4f4f");
        public static Color TextGlare => Color.FromHex("ffffff");
        public static Color TextLight => Color.FromHex("808080");

        public static Color Transparent => Color.Transparent;
        /// <summary>
        /// Alpha 204 of 255 makes the title white at 80% opacity.
        /// </summary>
        public static Color PageTitle => Color.FromRgba(255,255,255,204);
        #endregion
    }
}
