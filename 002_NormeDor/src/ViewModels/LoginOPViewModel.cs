/*
 * Backs an operator login screen and is marked obsolete in favour of a popup login. LoginCommand
 * runs ExecuteLogin behind the shared IsBusy guard and shows any exception as a short toast.
 * AutoLoginCommand passes along a SaxUserOP that is created once in the constructor.
 */
using NormeDor.Models;
using NormeDor.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    [Obsolete("Questa classe è deprecata in seguito all'utilizzo di PopupLogin")]
    public class LoginOPViewModel : BaseViewModel
    {
        public Command LoginCommand { get; set; }

        public Command AutoLoginCommand { get; set; }

        public LoginOPViewModel()
        {
            Title = "Login Area Operatore";
            // The AutoLoginCommand lambda captures this object, so every execution receives this
            // same instance rather than a new one.
            SaxUserOP SaxUserLogin = new SaxUserOP();
            LoginCommand = new Command(async () => await ExecuteLoginCommand());
            AutoLoginCommand = new Command(async () => await ExecuteAutoLoginCommand(SaxUserLogin));
        }

        private async Task ExecuteLoginCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await ExecuteLogin();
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

        private async Task ExecuteAutoLoginCommand(SaxUserOP e)
        {
            await Task.CompletedTask;
        }

        private async Task ExecuteLogin(SaxUserOP e = null)
        {
            await Task.CompletedTask;
        }
    }
}
