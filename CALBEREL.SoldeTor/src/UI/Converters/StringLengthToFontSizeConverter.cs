/*
 * Picks a named font size from a text length, so longer text gets smaller type. It accepts either
 * an int length or the string itself. Element-specific sizes are used when the parameter is an
 * Element. Any other input is returned unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public sealed class StringLengthToFontSizeConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // -1 marks "no usable length". It stays -1 for null, for other types, and for negative
            // ints, and such values are returned as given.
            var length = -1;
            if (value is int)
                length = (int)value;
            else if (value is string stringValue)
                length = stringValue?.Length ?? 0;
            if (length > -1)
            {
                // Lengths 26 and up use Micro, 21 to 25 use Small, 16 to 20 use Medium, and 15 or
                // fewer use Large. A 22-character title, for example, gets Small. A non-Element
                // parameter passes null to GetNamedSize.
                if (length > 25)
                    return Device.GetNamedSize(NamedSize.Micro,
                                               parameter as Element);
                else if (length > 20)
                    return Device.GetNamedSize(NamedSize.Small,
                                               parameter as Element);
                else if (length > 15)
                    return Device.GetNamedSize(NamedSize.Medium,
                                               parameter as Element);
                else
                    return Device.GetNamedSize(NamedSize.Large,
                                               parameter as Element);
            }
            return value;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return value;
        }
    }
}
