using System;
using System.Globalization;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class SetIsEnabledOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double && (double)value >= 1.0;
        }
    }
}
