/*
 * A XAML markup extension turns Source, an embedded resource name in this assembly, into an
 * ImageSource; a null Source yields null.
 */
using System;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Services
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            // The resource stream opens only when the image loads; an unknown name makes
            // GetManifestResourceStream return null instead of throwing.
            return ImageSource.FromStream(() => typeof(ImageResourceExtension).GetTypeInfo().Assembly.GetManifestResourceStream(Source));
        }
    }
}
