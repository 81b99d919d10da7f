using System;
using System.Globalization;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    /// <summary>Provides to percentage when converting XAML in order to serve dynamic sizes</summary>
    public sealed class ToPercentageConverter : IValueConverter
    {
        /// <summary>Method used to compute the given percentage of a numeric value</summary>
        /// <param name="value">The value that will be converted</param>
        /// <param name="targetType">The taget type where you want to convert</param>
        /// <param name="parameter">The percentage to apply to the value</param>
        /// <param name="culture">The culture info</param>
        /// <returns>Object that represents the conversion done</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 0 when the parameter does not parse, and the fallback below is then returned.
            double number;

            // Parsing uses the current thread culture, not the culture argument. The value must be
            // a boxed double; an int or string value falls through to 0.
            if (double.TryParse(parameter?.ToString(), out number) && value is double v)
            {
                // A parameter of "25" with a value of 200.0 gives 50.0.
                return (number / 100) * v;
            }

            return 0;
        }

        /// <summary>Method used to make the inverse conversion</summary>
        /// <param name="value">The value that will be converted</param>
        /// <param name="targetType">The targe type</param>
        /// <param name="parameter">Any param to </param>
        /// <param name="culture">The culture info</param>
        /// <returns>Object that represents the conversion done</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the input unchanged; it does not divide the percentage back out.
            return value;
        }
    }
}
