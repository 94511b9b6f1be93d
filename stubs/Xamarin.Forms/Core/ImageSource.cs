// Stand-in for Xamarin.Forms: ImageSource family (file, stream, uri) with string conversion.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public event EventHandler SourceChanged;
        protected void OnSourceChanged() => SourceChanged?.Invoke(this, EventArgs.Empty);

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = ct => Task.FromResult(stream()) };
        public static ImageSource FromUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null,
            propertyChanged: (b, o, n) => ((FileImageSource)b).OnSourceChanged());
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        public override string ToString() => "File: " + File;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null,
            propertyChanged: (b, o, n) => ((StreamImageSource)b).OnSourceChanged());
        public Func<CancellationToken, Task<Stream>> Stream { get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty); set => SetValue(StreamProperty, value); }
        public override string ToString() => "Stream";
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null,
            propertyChanged: (b, o, n) => ((UriImageSource)b).OnSourceChanged());
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public override string ToString() => "Uri: " + Uri;
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw new InvalidOperationException("Cannot convert null into ImageSource");
            return (ImageSource)value.Trim();
        }
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw new InvalidOperationException("Cannot convert null into FileImageSource");
            return (FileImageSource)value.Trim();
        }
    }
}
