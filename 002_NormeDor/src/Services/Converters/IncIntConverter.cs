/*
 * Binding converter that adds the integer in a string parameter to an int value and subtracts it
 * on the way back; value 0 with parameter "1" gives 1, and converting back gives 0. Any other
 * value, parameter type or unparseable parameter passes through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class IncIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int && parameter is string && Int32.TryParse((string)parameter, out var result))
            {
                return (int)value + result;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int && parameter is string && Int32.TryParse((string)parameter, out var result))
            {
                return (int)value - result;
            }

            return value;
        }
    }
}
