/*
 * Shows a QR code built from a string and lets the user go back, keep the code in the global
 * IStore<QRCode>, delete it from there, or leave to the root page. IsSaved comes from the
 * constructor argument and is exposed for the view to bind. All four commands share the IsBusy
 * guard and turn exceptions into "Errore" toasts.
 */
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class QRCodeTotemViewModel : BaseViewModel
    {
        private bool isSaved;
        public bool IsSaved
        {
            get => isSaved;
            set => SetProperty(ref isSaved, value);
        }
        public QRCode QRCode { get; set; }
        public ICommand RedoCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ExitCommand { get; }

        public QRCodeTotemViewModel(string qrCodeValue, bool isSaved)
        {
            Title = "QR Code identificativo";
            // Created once here; Save and Delete hand this same instance to the store.
            QRCode = new QRCode(qrCodeValue);
            IsSaved = isSaved;

            RedoCommand = new Command(async () => await ExecuteRedoCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            DeleteCommand = new Command(async () => await ExecuteDeleteCommand());
            ExitCommand = new Command(async () => await ExecuteExitCommand());
        }

        private async System.Threading.Tasks.Task ExecuteRedoCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // ".." goes back a single page, unlike Save, Delete and Exit, which pop to the
                // root.
                await Shell.Current.GoToAsync("..");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async System.Threading.Tasks.Task ExecuteSaveCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Navigates and confirms only when the store reports success; a false result
                // leaves the page open with no message.
                if (await DependencyService.Get<IStore<QRCode>>(DependencyFetchTarget.GlobalInstance).AddItemAsync(QRCode))
                {
                    await Shell.Current.Navigation.PopToRootAsync();
                    Toast.ShortAlert("QRCode salvato");
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async System.Threading.Tasks.Task ExecuteDeleteCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // result is reused: after removal it is true only when the user confirmed and the
                // store then reported success, so a "No" or a failed removal keeps the page open.
                bool result = await Shell.Current.DisplayAlert("Eliminazione QRCode", "Si è veramente sicuri di voler cancellare il QRCode?", "Sì", "No");

                if (result)
                    result = await DependencyService.Get<IStore<QRCode>>(DependencyFetchTarget.GlobalInstance).RemoveItemAsync(QRCode);

                if (result)
                {
                    await Shell.Current.Navigation.PopToRootAsync();
                    Toast.ShortAlert("QRCode eliminato");
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async System.Threading.Tasks.Task ExecuteExitCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await Shell.Current.Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
