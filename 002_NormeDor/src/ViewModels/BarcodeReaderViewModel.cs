using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    public class BarcodeReaderViewModel : BaseViewModel
    {
        private const string FLASH_ON_ICON = "ic_flash_on";
        private const string FLASH_OFF_ICON = "ic_flash_off";

        private readonly ZXingScannerView scannerView;
        private string username = string.Empty;
        private string password = string.Empty;
        private bool isScanning = false;
        private string flashIcon = FLASH_OFF_ICON;
        private Result scanResult = null;

        public string Username
        {
            get => username;
            set => username = Uri.UnescapeDataString(value);
        }

        public string Password
        {
            get => password;
            set => password = Uri.UnescapeDataString(value);
        }

        public bool IsScanning
        {
            get => isScanning;
            set => SetProperty(ref isScanning, value);
        }

        public string FlashIcon
        {
            get => flashIcon;
            set => SetProperty(ref flashIcon, value);
        }

        public Result ScanResult
        {
            get => scanResult;
            set => SetProperty(ref scanResult, value);
        }

        public ICommand FlashCommand { get; private set; }
        public ICommand ScanResultCommand { get; private set; }

        public BarcodeReaderViewModel(ZXingScannerView scannerView)
        {
            Title = "Lettore Codici";

            this.scannerView = scannerView;

            FlashCommand = new Command(() => ExecuteFlashCommand());

            ScanResultCommand = new Command((object result) =>
                    MainThread.BeginInvokeOnMainThread(async () => await ExecuteScanResultCommand(result as Result ?? ScanResult)));
        }

        private void ExecuteFlashCommand()
        {
            try
            {
                scannerView.IsTorchOn = !scannerView.IsTorchOn;
                FlashIcon = scannerView.IsTorchOn ? FLASH_ON_ICON : FLASH_OFF_ICON;
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
        }

        private async Task ExecuteScanResultCommand(Result result)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                if (result == null || string.IsNullOrWhiteSpace(result.Text))
                    return;

                IsScanning = false;

                await Shell.Current.GoToAsync("BarcodeReaderResultPage?saxuserusername=" + Uri.EscapeDataString(username) +
                                              "&saxuserpassword=" + Uri.EscapeDataString(password) +
                                              "&scanresult=" + Uri.EscapeDataString(result.Text));
            }
            catch (Exception ex)
            {
                IsScanning = true;
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
