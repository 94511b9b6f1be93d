/*
 * Lets the user view and persist the web API server address. On construction it reads the stored
 * settings, blocking until the read finishes, and falls back to the "url_webapi" application
 * resource when no non-blank address comes back. Saving writes the store (update or add) and then
 * copies the address into that same resource; the address comes either from the edited field or
 * from a preset string passed to a command. Each command checks and sets IsBusy, so a second
 * invocation is ignored while one runs, and it shows failures as a short toast instead of
 * propagating them.
 */
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private string srvIPAddress = string.Empty;
        public string SrvIPAddress
        {
            get => srvIPAddress;
            set => SetProperty(ref srvIPAddress, value);
        }

        public ICommand SaveCommand { get; private set; }
        public ICommand GoToHomeCommand { get; private set; }
        public ICommand PreSetServerNameCommand { get; private set; }

        public SettingsViewModel()
        {
            Title = "Impostazioni";

            var mySettings = new Settings();
            // Wait() holds the constructor until GetItemAsync has had its chance to fill
            // mySettings, so the check below sees the loaded address.
            Xamarin.Forms.DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings).Wait();
            if (mySettings != null && !string.IsNullOrWhiteSpace(mySettings.SrvIPAddress))
            {
                SrvIPAddress = mySettings.SrvIPAddress;
            }
            else
            {
                // With nothing usable stored, the field starts from the application resource.
                SrvIPAddress = Xamarin.Forms.Application.Current.Resources["url_webapi"].ToString();
            }

            SaveCommand = new Command(async () =>
                    await ExecuteSaveCommand());

            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());

            // The command parameter supplies the address, so a view can bind preset values
            // straight to a save.
            PreSetServerNameCommand = new Command<string>(
                    async (string srvIPAddress) => await ExecutePreSetServerNameCommand(srvIPAddress));
        }
        private async Task SaveSettings()
        {
            var mySettings = new Settings();
            await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings);
            // A stored non-blank address means a record exists and is updated; otherwise a new
            // Settings holding the address is added.
            if (mySettings != null && !string.IsNullOrWhiteSpace(mySettings.SrvIPAddress))
            {
                mySettings.SrvIPAddress = SrvIPAddress;
                await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().UpdateItemAsync(mySettings);
            }
            else
            {
                mySettings = new Settings();
                mySettings.SrvIPAddress = SrvIPAddress;
                await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().AddItemAsync(mySettings);
            }
            // Keeps the application resource equal to the value just stored.
            Xamarin.Forms.Application.Current.Resources["url_webapi"] = mySettings.SrvIPAddress;
            Toast.LongAlert("Impostazioni salvate.");
        }
        private async Task ExecuteSaveCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                // Only null or empty is rejected here; whitespace passes through to storage. The
                // thrown message reaches the user via the catch below.
                if (string.IsNullOrEmpty(SrvIPAddress))
                {
                    throw new Exception("Compilare tutti i campi");
                }
                await SaveSettings();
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
        private async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                await Shell.Current.GoToAsync("//home");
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
        private async Task ExecutePreSetServerNameCommand(string srvIPAddress)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (string.IsNullOrEmpty(srvIPAddress))
                {
                    throw new Exception("Nulla da salvare");
                }

                // Setting the property first refreshes the bound field and gives SaveSettings the
                // value it stores.
                SrvIPAddress = srvIPAddress;
                await SaveSettings();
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
