using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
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

                var saxUserOP = new SaxUserOP();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(saxUserOP);
                string user = string.IsNullOrWhiteSpace(saxUserOP.Username) ? username : saxUserOP.Username;

                var myItem = new TVocText(Convert.ToBase64String(Encoding.UTF8.GetBytes(user)), Convert.ToBase64String(Encoding.UTF8.GetBytes(ScanResult)));
                var myTPresenter = new TPresenter(DateTime.Now, DeviceInfos.GetClientName(), typeof(TVocText).Name, myItem);
                var myResult = await RESTClient.Instance.StringRequestAsync_OLD("post", Application.Current.Resources["url_webapi"].ToString() + "/normedor/vocaltext/", myTPresenter, new SaxUserOP(username, password), "");

                if (string.IsNullOrWhiteSpace(myResult))
                    throw new Exception("Errore durante l'invio del codice. Riprovare.");

                if (myResult != user)
                    throw new Exception(myResult);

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
