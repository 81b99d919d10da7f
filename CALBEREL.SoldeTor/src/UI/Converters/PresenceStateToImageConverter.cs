/*
 * Picks an overlay image file for the DoNotDisturb and Busy presence states. Every other state,
 * including non-PresenceState input, yields null, so no image source is set.
 */
using System;
using System.Globalization;
using SoldeTor.Utility.Server.Models;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public class PresenceStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var presenceState = PresenceState.Unknown;
            if (value is PresenceState)
                presenceState = (PresenceState)value;
            if (presenceState == PresenceState.DoNotDisturb) return ImageSource.FromFile("PresenceDoNotDisturb.png");
            if (presenceState == PresenceState.Busy) return ImageSource.FromFile("PresenceBusy.png");
            // Returning null leaves the bound Image with no source, which hides the overlay.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
