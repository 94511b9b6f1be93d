using NormeDor.Models;
using NormeDor.Services;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    [QueryProperty(nameof(ScanResult), "scanresult")]
    public class BarcodeReaderResultViewModel : BaseViewModel
    {
        private string username = string.Empty;
        public string Username
        {
            get => username;
            set => username = Uri.UnescapeDataString(value);
        }
        private string password = string.Empty;
        public string Password
        {
            get => password;
            set => password = Uri.UnescapeDataString(value);
        }
        private string scanResult = string.Empty;
        public string ScanResult
        {
            get => scanResult;
            set => SetProperty(ref scanResult, Uri.UnescapeDataString(value ?? string.Empty));
        }

        public ICommand BackCommand { get; private set; }
        public ICommand SendCommand { get; private set; }

        public BarcodeReaderResultViewModel()
        {
            Title = "Lettore Codici";

            BackCommand = new Command(async () => await ExecuteBackCommand());
            SendCommand = new Command(async () => await ExecuteSendCommand());
        }

        private async Task ExecuteBackCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteSendCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(ScanResult))
                    throw new Exception("Nessun codice da inviare alla piattaforma Fennera");

                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(ScanResult)))
                {
                    await RESTClient.Instance.FileUploadRequestAsync_OLD("post",
                                  $"{Application.Current.Resources["url_webapi"]}/normedor/upload-file/?option=ck_NormeDor_SendBarcode",
                                  stream, "Barcode_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt",
                                  new SaxUserOP(username, password));
                }

                Toast.ShortAlert("Invio riuscito");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
