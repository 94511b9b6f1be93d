using System;
using System.Globalization;
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class GetIfCodaStored : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is TCodaFilaVia))
            {
                return false;
            }

            TTicket savedTicket = new TTicket(((TCodaFilaVia)value).ID, null);
            DependencyService.Get<IStore<TTicket>>().GetItemAsync(savedTicket).Wait();
            return savedTicket.Payload != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
