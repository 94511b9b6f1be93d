/*
 * Holds the state of a QR code acquisition screen: a scan image, a flag for whether it is shown,
 * and QrCodeAcquireCommand behind the shared IsBusy guard.
 */
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly.
    /// </summary>
    class QrCodeViewModel : BaseViewModel
    {
        public Command QrCodeAcquireCommand { get; set; }

        private bool imgScanIsVisible;
        public bool ImgScanIsVisible
        {
            get => imgScanIsVisible;
            set => SetProperty(ref imgScanIsVisible, value);
        }
        private ImageSource imgScanSource;
        public ImageSource ImgScanSource
        {
            get => imgScanSource;
            set => SetProperty(ref imgScanSource, value);
        }

        public QrCodeViewModel()
        {
            Title = "Acquisizione QRCode";
            QrCodeAcquireCommand = new Command(async () => await ExecuteQrCodeAcquireCommand());
        }

        private async Task ExecuteQrCodeAcquireCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // Each accepted acquisition first hides and clears any earlier scan image.
            ImgScanIsVisible = false;
            ImgScanSource = null;

            try
            {
                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
