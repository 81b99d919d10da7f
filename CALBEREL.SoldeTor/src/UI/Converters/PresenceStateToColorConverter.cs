/*
 * Maps a presence state to an indicator colour. Unknown, Invisible, non-PresenceState values and
 * unlisted states get white. Available, Away, and the pair DoNotDisturb and Busy each get a fixed
 * hex colour.
 */
using System;
using System.Globalization;
using SoldeTor.Utility.Server.Models;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public class PresenceStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a PresenceState is treated as Unknown and therefore shown
            // white.
            var presenceState = PresenceState.Unknown;
            if (value is PresenceState)
                presenceState = (PresenceState)value;
            if (presenceState == PresenceState.Unknown) return Color.White;
            if (presenceState == PresenceState.Invisible) return Color.White;
            if (presenceState == PresenceState.Available) return Color.FromHex("32cd32");
            // DoNotDisturb and Busy deliberately share one hex colour, so they look the same.
            if (presenceState == PresenceState.DoNotDisturb) return Color.FromHex("cd5c5c");
            if (presenceState == PresenceState.Busy) return Color.FromHex("cd5c5c");
            if (presenceState == PresenceState.Away) return Color.FromHex("ffd700");
            // Catches enum values added beyond the ones checked above.
            return Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
