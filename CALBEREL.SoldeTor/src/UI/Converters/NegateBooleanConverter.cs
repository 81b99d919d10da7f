using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    /// <summary>
    /// Turns true into false and false into true, both ways; a value that is no bool counts as false.
    /// </summary>
    public sealed class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }
    }
}
