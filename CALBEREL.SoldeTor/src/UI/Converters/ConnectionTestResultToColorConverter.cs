/*
 * Maps a connection test result to a text colour: red for Failed, green for Succeeded, black for
 * Running. Values of any other type, and enum values outside those three, also give black.
 * ConvertBack hands the value back unchanged.
 */
using System;
using System.Globalization;
using CALBEREL.SoldeTor.UI.Models;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public class ConnectionTestResultToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts as Running, so a null or wrong-typed value shows the neutral black.
            var connectionTestResult = ConnectionTestResult.Running;
            if (value is ConnectionTestResult)
                connectionTestResult = (ConnectionTestResult)value;
            switch (connectionTestResult)
            {
                case ConnectionTestResult.Failed:
                    return Color.Red;
                case ConnectionTestResult.Running:
                    return Color.Black;
                case ConnectionTestResult.Succeeded:
                    return Color.Green;
            }
            // Reached only by numeric enum values that match none of the named cases.
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
