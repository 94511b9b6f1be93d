/*
 * Binding converter that turns a TCodaFilaVia into its image from the AppImmaginiCode cache. It
 * matches by ID and picks Immagine when CodaAttiva is true and ImmagineChiuso otherwise. Null or
 * wrong input, an unloaded cache, or no ID match all give the "no_image" file. ConvertBack returns
 * the value untouched.
 */
using System;
using System.Globalization;
using System.IO;
using NormeDor.Models;
using Xamarin.Forms;

namespace NormeDor.Services
{
    public class GetImgCoda : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is TCodaFilaVia))
            {
                return ImageSource.FromFile("no_image");
            }

            // The cache fills on a background task, so bindings evaluated before it arrives get
            // the placeholder.
            if (AppImmaginiCode.Instance.ImmaginiCode == null)
            {
                return ImageSource.FromFile("no_image");
            }

            var coda = (TCodaFilaVia)value;
            var myImmaginiCoda = AppImmaginiCode.Instance.ImmaginiCode.ImmaginiCode.Find((x) => x.ID == coda.ID);
            if (myImmaginiCoda == null)
            {
                return ImageSource.FromFile("no_image");
            }

            if (coda.CodaAttiva)
            {
                // Each time the image source invokes this factory, it builds a new MemoryStream
                // from the stored bytes.
                return ImageSource.FromStream(() => new MemoryStream(myImmaginiCoda.Immagine.StreamToBytes()));
            }

            return ImageSource.FromStream(() => new MemoryStream(myImmaginiCoda.ImmagineChiuso.StreamToBytes()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
