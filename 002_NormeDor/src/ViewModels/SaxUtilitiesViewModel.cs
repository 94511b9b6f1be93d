/*
 * Guards the platform utility pages behind an operator login. ExecuteGoToPageCommand tries a login
 * without credentials and, when the user has a token, a fingerprint check. It then either signs in
 * at once or raises IsLogin for the form. LoginCommand does the credential login and navigates to
 * the requested route with the user's name and password in the query string. UrlPageAfterLogin
 * carries the target route between these steps, and all commands share IsBusy, so only one runs at
 * a time.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using NormeDor.Models;
using NormeDor.Services;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class SaxUtilitiesViewModel : BaseViewModel
    {        
        private string username = String.Empty;
        private string password = String.Empty;
        private bool isLogin = false;
        /// <summary>
        /// Target route kept between ExecuteGoToPageCommand and the login that follows;
        /// LoginCloseCommand clears it.
        /// </summary>
        private string urlPageAfterLogin = String.Empty;

        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }

        public string UrlPageAfterLogin
        {
            get => urlPageAfterLogin;
            set => SetProperty(ref urlPageAfterLogin, value);
        }

        public ICommand GoToPageCommand { get; }
        public ICommand GoToInfoCommand { get; }
        public ICommand GoToHomeCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }

        public SaxUtilitiesViewModel()
        {
            Title = "Utilità Piattaforma Fennera";

            GoToPageCommand = new Command<string>(async (string urlpage) => await ExecuteGoToPageCommand(urlpage));
            GoToInfoCommand = new Command<string>(async (string text) => await ExecuteGoToInfoCommand(text));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
            LoginCommand = new Command<string>(async (urlpage) => await ExecuteLoginCommand(urlpage));
            LoginCloseCommand = new Command(async () => await ExecuteLoginCloseCommand());
        }

        /// <summary>
        /// bioLogin records a successful fingerprint check, so the finally block keeps the token in
        /// Password and the login runs afterwards.
        /// </summary>
        private async Task ExecuteGoToPageCommand(string urlpage)
        {
            if (IsBusy) return;
            IsBusy = true;
            bool bioLogin = false;

            try
            {
                // A blank route goes to the catch and shows the "not available" toast.
                if (String.IsNullOrWhiteSpace(urlpage))
                    throw new Exception("Funzionalità non disponibile");

                ISaxUser mySaxUser = await Services.Login.ExecuteLogin<SaxUserOP>();

                if (mySaxUser is SaxUserOP)
                {
                    Username = mySaxUser.Username;
                    UrlPageAfterLogin = urlpage;
                    // Fingerprint is offered only when the stored user has a token. A failed or
                    // cancelled check falls back to the login form.
                    if (!String.IsNullOrWhiteSpace(mySaxUser.Token))
                    {
                        IAuthenticationResult AuthenticationResult = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration("Fennera Biometrics", "Accedi utilizzando le impronte digitali"));
                        if (AuthenticationResult.Authenticated)
                        {
                            // The token goes into Password, which ExecuteLoginCommand sends
                            // together with Username.
                            Password = mySaxUser.Token;
                            bioLogin = true;
                        }
                        else
                        {
                            IsLogin = true;
                        }
                    }
                    else
                    {
                        IsLogin = true;
                    }
                }
                else
                {
                    // Any result that is not a SaxUserOP, including null, needs the form, and the
                    // route is still kept for after the login.
                    IsLogin = true;
                    UrlPageAfterLogin = urlpage;
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                if (!bioLogin)
                    Password = String.Empty;
                IsBusy = false;
            }
            // This runs after the finally has reset IsBusy, because ExecuteLoginCommand returns at
            // once while IsBusy is true. It goes through the command, so this method does not
            // await the login.
            if (bioLogin && LoginCommand.CanExecute(UrlPageAfterLogin))
                LoginCommand.Execute(UrlPageAfterLogin);
        }

        async Task ExecuteGoToInfoCommand(string text)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await Shell.Current.DisplayAlert("Info", text, "OK");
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

        async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (IsLogin)
                {                  
                    IsLogin = false;                    
                }

                await Shell.Current.GoToAsync("//home");
                return;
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

        /// <summary>
        /// Logs in with the bound credentials and navigates to urlpage with the returned user's
        /// escaped Username and Password as query parameters. Errors end as a toast, and Password
        /// is cleared in every outcome.
        /// </summary>
        async Task ExecuteLoginCommand(string urlpage)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                ISaxUser mySaxUser;
                mySaxUser = await Services.Login.ExecuteLogin<SaxUserOP>(username, password);

                IsLogin = false;
                
                // A route containing "camera-" is split into a route and a camera mode. For
                // "camera-scan" the mode is "scan", and the route is cut at the first "-" to
                // "camera", then sent with cameramode=scan.
                if (urlpage.Contains("camera-"))
                {
                    string mode = urlpage.Replace("camera-", "");
                    urlpage = urlpage.Remove(urlpage.IndexOf("-"));

                    await Shell.Current.GoToAsync(urlpage + "?saxuserusername=" + Uri.EscapeDataString(mySaxUser.Username) + "&saxuserpassword=" + Uri.EscapeDataString(mySaxUser.Password) + "&cameramode=" + Uri.EscapeDataString(mode));
                    
                }
                else
                {
                    await Shell.Current.GoToAsync(urlpage + "?saxuserusername=" + Uri.EscapeDataString(mySaxUser.Username) + "&saxuserpassword=" + Uri.EscapeDataString(mySaxUser.Password));
                    
                }
                // The success toast is skipped on iOS.
                if (Device.RuntimePlatform != Device.iOS)
                    Toast.ShortAlert("Login Operatore Effettuato");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                Password = String.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cancels the form by clearing IsLogin, the pending route and both credentials; the
        /// awaited CompletedTask only keeps the method asynchronous.
        /// </summary>
        async Task ExecuteLoginCloseCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                IsLogin = false;
                UrlPageAfterLogin = String.Empty;
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                Username = String.Empty;
                Password = String.Empty;
                IsBusy = false;
                
            }
        }


    }
}
