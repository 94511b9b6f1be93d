// Stand-in for ZXing.Net.Mobile(.Forms): the barcode image view encodes and the scanner view decodes the image the phone's camera is given, both with the real ZXing.Net.
using System;
using System.IO;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public int DelayBetweenAnalyzingFrames { get; set; } = 150;
        public int DelayBetweenContinuousScans { get; set; } = 1000;
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null, propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null, propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Regenerate());

        public string BarcodeValue { get => (string)GetValue(BarcodeValueProperty); set => SetValue(BarcodeValueProperty, value); }
        public BarcodeFormat BarcodeFormat { get => (BarcodeFormat)GetValue(BarcodeFormatProperty); set => SetValue(BarcodeFormatProperty, value); }
        public EncodingOptions BarcodeOptions { get => (EncodingOptions)GetValue(BarcodeOptionsProperty); set => SetValue(BarcodeOptionsProperty, value); }

        public PixelData Pixels { get; private set; }
        public string Error { get; private set; }

        void Regenerate()
        {
            Pixels = null; Error = null;
            if (string.IsNullOrEmpty(BarcodeValue)) { Source = null; return; }
            try
            {
                var o = BarcodeOptions ?? new EncodingOptions();
                var opts = new EncodingOptions { Width = o.Width > 0 ? o.Width : 300, Height = o.Height > 0 ? o.Height : 300, Margin = o.Margin, PureBarcode = o.PureBarcode };
                Pixels = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = opts }.Write(BarcodeValue);
                var png = ToPng();
                Source = ImageSource.FromStream(() => new MemoryStream(png));
            }
            catch (Exception e) { Error = e.Message; Source = null; }
        }

        public byte[] ToPng()
        {
            if (Pixels == null) return null;
            var info = new SKImageInfo(Pixels.Width, Pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var bmp = new SKBitmap(info);
            System.Runtime.InteropServices.Marshal.Copy(Pixels.Pixels, 0, bmp.GetPixels(), Pixels.Pixels.Length);
            using var data = bmp.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanSoon());
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanSoon());
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }
        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; } = new ZXing.Mobile.MobileBarcodeScanningOptions();

        bool scanQueued;
        void ScanSoon()
        {
            if (!IsScanning || !IsAnalyzing || scanQueued) return;
            scanQueued = true;
            StandIn.UiThread.Post(() => { scanQueued = false; Scan(); });
        }

        public Result Scan()
        {
            if (!IsScanning || !IsAnalyzing) return null;
            var path = StandIn.Phone.Ask("camera-photo", "scan")?.Trim().Trim('"');
            if (string.IsNullOrEmpty(path)) return null;
            var result = ScanFile(path);
            if (result == null) ScanSoon(); // a camera keeps scanning: the next picture
            return result;
        }

        public Result ScanFile(string path)
        {
            Result result;
            try { result = Decode(path); }
            catch (Exception e) { StandIn.Phone.Show("toast", "Immagine non leggibile: " + e.Message); return null; }
            if (result == null) { StandIn.Phone.Show("toast", "Nessun codice trovato in " + Path.GetFileName(path)); return null; }
            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true) ScanResultCommand.Execute(result);
            return result;
        }

        Result Decode(string path)
        {
            using var original = SKBitmap.Decode(path) ?? throw new InvalidDataException("formato non riconosciuto");
            using var bmp = original.Copy(SKColorType.Rgba8888) ?? original;
            var bytes = new byte[bmp.Width * bmp.Height * 4];
            System.Runtime.InteropServices.Marshal.Copy(bmp.GetPixels(), bytes, 0, bytes.Length);
            var source = new RGBLuminanceSource(bytes, bmp.Width, bmp.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var options = new DecodingOptions { TryHarder = true };
            return new BarcodeReaderGeneric { Options = options, AutoRotate = true }.Decode(source);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).top.Text = (string)n);
        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).bottom.Text = (string)n);
        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        readonly Label top = new Label(), bottom = new Label();
        public ZXingDefaultOverlay()
        {
            Children.Add(top);
            Children.Add(bottom);
        }

        public string TopText { get => (string)GetValue(TopTextProperty); set => SetValue(TopTextProperty, value); }
        public string BottomText { get => (string)GetValue(BottomTextProperty); set => SetValue(BottomTextProperty, value); }
        public bool ShowFlashButton { get => (bool)GetValue(ShowFlashButtonProperty); set => SetValue(ShowFlashButtonProperty, value); }
    }
}
