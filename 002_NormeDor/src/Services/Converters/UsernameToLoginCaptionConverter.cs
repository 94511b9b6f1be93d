using System;
using System.Globalization;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class UsernameToLoginCaptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? "Login" : "Logout";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
