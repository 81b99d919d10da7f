/*
 * Applies a comma-separated chain of arithmetic steps, such as "*2,+4", to a bound double and
 * undoes the chain for two-way bindings. Convert splits the parameter and passes the steps to
 * Calculate. ConvertBack reverses the step order and sets convertBack, so each operator is applied
 * as its inverse. When the binding target is a Thickness, Convert turns the result into equal top
 * and bottom padding with zero left and right.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public sealed class ArithmeticConverter : IValueConverter
    {
        public static object Calculate(object value,
                                       string[] operations,
                                       bool convertBack = false)
        {
            // Values that are not doubles, or an empty step list, fall through and come back
            // unchanged.
            if ((operations.Length > 0) && (value is double))
            {
                var result = (double)value;
                // Only values above -1 are calculated. A value of -1 or lower, such as a "not set"
                // marker, is returned as it is.
                if (result > -1)
                {
                    foreach (var operation in operations)
                    {
                        // Each step is one operator character followed by a number.
                        // Single-character steps, numbers that fail to parse and unknown operator
                        // characters are skipped without error.
                        if (operation.Length > 1)
                        {
                            if (double.TryParse(operation.Substring(1), out double operand))
                            {
                                // Example: value 10 with "*2,+4" gives 10*2=20, then 20+4=24.
                                if (!convertBack)     // calculation
                                {
                                    switch (operation[0])
                                    {
                                        case '+':     // addition
                                            result += operand;
                                            break;
                                        case '-':     // subtraction
                                            result -= operand;
                                            break;
                                        case '*':     // multiplication
                                            result *= operand;
                                            break;
                                        case '/':     // division
                                            result /= operand;
                                            break;
                                    }
                                }
                                else     // convert back
                                {
                                    // Example: the convert back of 24 gets the reversed steps
                                    // "+4,*2", giving 24-4=20, then 20/2=10, which restores the
                                    // original value.
                                    switch (operation[0])
                                    {
                                        case '+':     // addition
                                            result -= operand;
                                            break;
                                        case '-':     // subtraction
                                            result += operand;
                                            break;
                                        case '*':     // multiplication
                                            result /= operand;
                                            break;
                                        case '/':     // division
                                            result *= operand;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    return result;
                }
            }
            return value;
        }

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // If the parameter is not a string, result stays the boxed int 0. A Thickness target
            // then gets Thickness(0), because that 0 is not a double.
            var result = (object)0;
            if (parameter is string stringParameter)
                result = Calculate(value,
                                   stringParameter.Split(','));
            if (targetType == typeof(Thickness))
            {
                if (result is double)
                {
                    var padding = (double)result;
                    // Thickness takes left, top, right, bottom, so only the vertical edges get the
                    // computed padding.
                    return new Thickness(0,
                                         padding,
                                         0,
                                         padding);
                }
                else
                {
                    return new Thickness(0);
                }
            }
            return result;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            // The steps are reversed so that inverse steps undo the chain in the opposite order. A
            // null parameter becomes one empty step, which is skipped, so the value returns
            // unchanged.
            return Calculate(value,
                             (((string)parameter) ?? string.Empty).Split(',').Reverse().ToArray(),
                             true);
        }
    }
}
