using System;
using System.Globalization;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class BoolToLockConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? ImageSource.FromFile("ic_lock") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
