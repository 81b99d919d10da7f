/*
 * Turns a value into a visibility-style bool. An int is true when it is non-zero, a string is true
 * when it is non-empty, and any other value is true when it is not null. ConvertBack returns the
 * value untouched.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public sealed class DefaultToBoolConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (value is int)
                return ((int)value != 0);
            // A null string fails this type test and reaches the null check below, so it also
            // yields false.
            if (value is string stringValue)
                return !string.IsNullOrEmpty(stringValue);
            return (value != null);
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
