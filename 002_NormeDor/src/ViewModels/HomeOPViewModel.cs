/*
 * Operator-area home screen: lists operator services from a shared cache and opens each one
 * through a Shell route or the in-app web page, logging in first when a service needs it. Opening
 * a login-protected service sets UrlRedirect and tries a portal login. CheckBioToken then either
 * copies a stored token into Password after a fingerprint check or sets IsLogin to show the manual
 * login form. On the native path and the session-error retry, a successful fingerprint check runs
 * LoginCommand with UrlRedirect. LoginCommand logs in with Username and Password, puts the portal
 * session id into the URL and navigates; Password is cleared on every outcome. Each command
 * returns at once while IsBusy is set and reports errors as toasts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

using NormeDor.Models;
using NormeDor.Services;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace NormeDor.ViewModels
{
    public class HomeOPViewModel : BaseViewModel
    {
        private string username = string.Empty;
        private string password = string.Empty;
        private string urlRedirect = string.Empty;
        private bool isLogin = false;
        private bool isLoadFenneraServices = false;
        private bool isServicesDisabled = false;
        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
        public string UrlRedirect
        {
            get { return urlRedirect; }
            set { SetProperty(ref urlRedirect, value); }
        }
        public bool IsLogin
        {
            get { return isLogin; }
            set { SetProperty(ref isLogin, value); }
        }
        public bool IsLoadFenneraServices
        {
            get { return isLoadFenneraServices; }
            set { SetProperty(ref isLoadFenneraServices, value); }
        }
        public bool IsServicesDisabled
        {
            get { return isServicesDisabled; }
            set { SetProperty(ref isServicesDisabled, value); }
        }
        public ObservableCollection<TFenneraService> FenneraServices { get; set; }

        public ICommand GoToWebCommand { get; }
        public ICommand GoToInfoCommand { get; }
        public ICommand GoToHomeCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }
        public ICommand LoadFenneraServicesCommand { get; }


        /// <summary>
        /// Fills the list from the cache right away; the two page names are passed on to
        /// LoginCommand for the chat routes.
        /// </summary>
        public HomeOPViewModel(string chatPageName, string videoChatPageName)
        {
            Title = "Area Operatore";

            FenneraServices = new ObservableCollection<TFenneraService>();
            LoadFenneraService(App.Consts.Area.OPERATORE);

            GoToWebCommand = new Command<string>(async (string fenneraServiceID) => await ExecuteGoToWebCommand(fenneraServiceID));
            GoToInfoCommand = new Command<string>(async (string text) => await ExecuteGoToInfoCommand(text));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
            LoginCommand = new Command<string>(async (string url) => await ExecuteLoginCommand(url, chatPageName, videoChatPageName));
            LoginCloseCommand = new Command(async () => await ExecuteLoginCloseCommand());
            LoadFenneraServicesCommand = new Command<string>(async (string forceRefresh) => await ExecuteLoadFenneraServicesCommand(forceRefresh));
        }

        /// <summary>
        /// Returns true only when the user has a stored token and fingerprint authentication
        /// succeeds; in that case the token becomes Password for ExecuteLoginCommand. A missing
        /// user or token, or a failed check, sets IsLogin to show the manual form instead.
        /// </summary>
        private async Task<bool> CheckBioToken(ISaxUser aSaxUser)
        {
            bool lBioLogin = false;
            if (aSaxUser != null && !string.IsNullOrWhiteSpace(aSaxUser.Token))
            {
                var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration("Fennera Biometrics", "Accedi utilizzando le impronte digitali"));
                if (result.Authenticated)
                {
                    Password = aSaxUser.Token;
                    lBioLogin = true;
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
            return lBioLogin;
        }

        private async Task ExecuteGoToWebCommand(string fenneraServiceID)
        {
            if (IsBusy) return;
            IsBusy = true;
            bool bioLogin = false;
            try
            {
                TFenneraService fenneraService = null;
                foreach (TFenneraService service in FenneraServices)
                {
                    // int.Parse throws on a non-numeric ID, which ends in the general catch with a
                    // toast and cleared portal cookies.
                    if (service.ID == int.Parse(fenneraServiceID)) { fenneraService = service; break; }
                }
                // Missing, URI-less and inactive services all give the same "not available" error.
                if (fenneraService==null || string.IsNullOrWhiteSpace(fenneraService.URI) || !fenneraService.IsActive) throw new Exception("Funzionalità non disponibile");

                if (fenneraService.IsNative)
                {
                    if (fenneraService.NeedLogin)
                    {
                        // For native services the URI itself is the redirect target;
                        // ExecuteLoginCommand compares it with the native chat and video chat
                        // URIs.
                        UrlRedirect = fenneraService.URI;
                        ISaxUser aSaxUser = await Login.ExecuteLoginPortal<SaxUserOP>();
                        if (aSaxUser is SaxUserOP && !aSaxUser.IsEmpty())
                        {
                            Username = aSaxUser.Username;
                        }
                        bioLogin = await CheckBioToken(aSaxUser);
                    }
                    else
                    {
                        await Shell.Current.GoToAsync(fenneraService.URI);
                    }
                }
                else
                {
                    if (fenneraService.NeedLogin)
                    {
                        // Moves the portal query after the service URI: a portal "base/?a=1"
                        // becomes "base?a=1", and with URI "/svc?idsessione=" the result is
                        // "base/svc?idsessione=&a=1".
                        string urlPortal = Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?", "?");
                        if (urlPortal.Contains("?")) { UrlRedirect = urlPortal.Substring(0, urlPortal.IndexOf("?")) + fenneraService.URI + "&" + urlPortal.Substring(urlPortal.IndexOf("?") + 1); }
                        else {UrlRedirect = urlPortal+fenneraService.URI;}
                        ISaxUser aSaxUser = await Login.ExecuteLoginPortal<SaxUserOP>();
                        if (aSaxUser is SaxUserOP && !aSaxUser.IsEmpty())
                        {
                            // Appends the portal session id after the "?idsessione=" placeholder;
                            // a URL without the placeholder is left unchanged.
                            string url = urlRedirect.Replace("?idsessione=", "?idsessione=" + ((SaxUserOP)aSaxUser).PortalSessionID);
                            await Shell.Current.GoToAsync($"web?usertype=OP&url={Uri.EscapeDataString(url)}");
                            return;
                        }
                        // Reached only when the portal login gave no usable operator user. The
                        // return that follows leaves before the LoginCommand call at the end of
                        // the method.
                        bioLogin = await CheckBioToken(aSaxUser);
                        return;
                    }
                    else
                    {
                        // While the manual login form is showing, services that need no login are
                        // not opened.
                        if (!isLogin)
                            await Shell.Current.GoToAsync($"web?usertype=OP&url={Uri.EscapeDataString(fenneraService.URI)}");
                    }
                }
            }
            catch (PortalSessionException ex)
            {
                // A portal session error triggers one retry through ExecuteLogin; unlike the
                // general catch, this path keeps the portal cookies.
                Toast.ShortAlert(ex.Message);
                try
                {
                    ISaxUser aSaxUser = await Login.ExecuteLogin<SaxUserOP>();
                    if (aSaxUser is SaxUserOP && !aSaxUser.IsEmpty())
                    {
                        Username = aSaxUser.Username;
                    }
                    bioLogin = await CheckBioToken(aSaxUser);
                }
                catch (Exception exRetry) { Toast.ShortAlert(exRetry.Message); }
            }
            catch (Exception ex)
            {
                // Any other failure clears the operator portal cookies before showing the message.
                CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally { IsBusy = false; }
            // Runs after the finally has reset IsBusy, because otherwise ExecuteLoginCommand would
            // return at its busy guard.
            if (bioLogin && LoginCommand.CanExecute(UrlRedirect)) LoginCommand.Execute(UrlRedirect);
        }
        private async Task ExecuteGoToInfoCommand(string text)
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
            finally { IsBusy = false; }
        }
        private async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Hides the login form before navigating back to the home route.
                if (IsLogin) IsLogin = false;
                await Shell.Current.GoToAsync("//home");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally { IsBusy = false; }
        }
        private async Task ExecuteLoginCommand(string url, string chatPageName, string videoChatPageName)
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                ISaxUser saxUser = await Login.ExecuteLogin<SaxUserOP>(Username, Password);
                // A null login keeps the form visible and throws, so the message shows through the
                // catch below.
                if (saxUser == null) { IsLogin = true; throw new Exception(AppResources.LoginTitle + ": " + AppResources.LoginContent);}
                IsLogin = false;
                string fenneraServiceUri = url.Replace("?idsessione=", "?idsessione=" + ((SaxUserOP)saxUser).PortalSessionID);
                if (fenneraServiceUri == FenneraServiceNativeUri.ChatOP)
                {
                    // For the operator chat, the first valid chat is requested and its "ref" value
                    // becomes the chat URI passed to the chat page.
                    Dictionary<string, string> result = await RESTClient.Instance.JsonRequestAsync<Dictionary<string, string>>(RESTClient.HTTPMETHOD.GET,
                                                                  $"{Application.Current.Resources["url_webapi"]}/api/v1.0/chat/firstvalidchat/",
                                                                  null,
                                                                  new SaxUserOP(saxUser.Username, saxUser.Password));
                    // The credentials are escaped for the query string; the receiving view model
                    // unescapes them in its setters.
                    if (result != null) await Shell.Current.GoToAsync($"{chatPageName}?saxuserusername={Uri.EscapeDataString(username)}&saxuserpassword={Uri.EscapeDataString(password)}&usertype={Uri.EscapeDataString(UserTypes.OP)}&urichat={Uri.EscapeDataString(result["ref"])}");
                }
                else if (fenneraServiceUri == FenneraServiceNativeUri.VideoChatOP)
                {
                    throw new Exception("Funzionalità non disponibile");
                }
                else
                {
                    await Shell.Current.GoToAsync($"web?usertype=OP&url={Uri.EscapeDataString(fenneraServiceUri)}");
                }
            }
            catch (Exception ex)
            {
                CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            { 
                // Clearing Password on every outcome keeps neither a typed password nor a
                // biometric token after the attempt.
                Password = string.Empty;
                IsBusy = false; 
            }
        }
        private async Task ExecuteLoginCloseCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                IsLogin = false;
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                // Closing the form discards both credentials, even if the close itself fails.
                Username = string.Empty;
                Password = string.Empty;
                IsBusy = false;
            }
        }
        /// <summary>
        /// The parameter arrives as a string; anything bool.TryParse rejects counts as false.
        /// Services are reloaded only when forced or when the cache is empty.
        /// </summary>
        private async Task ExecuteLoadFenneraServicesCommand(string forceRefresh = "false")
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                bool lforceRefresh = false; bool.TryParse(forceRefresh, out lforceRefresh);
                if (lforceRefresh || AppFenneraServices.Instance.FenneraServices.Count < 1)
                {
                    IsLoadFenneraServices = true;
                    try
                    {
                        // After the shared cache reloads, the operator list is rebuilt from it.
                        await AppFenneraServices.Instance.LoadFenneraServices(true);
                        LoadFenneraService(App.Consts.Area.OPERATORE);
                    }
                    finally
                    {
                        IsLoadFenneraServices = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Rebuilds the visible list from the cache. Hidden and inactive services are skipped; an
        /// empty area keeps every remaining service, otherwise only those whose Area equals it.
        /// </summary>
        private void LoadFenneraService(string area = "")
        {
            bool lHasServices = (AppFenneraServices.Instance.FenneraServices.Count > 0);
            FenneraServices.Clear();
            foreach (TFenneraService service in AppFenneraServices.Instance.FenneraServices)
            {
                if (!service.IsHide)
                {
                    if ((service.IsActive && string.IsNullOrWhiteSpace(area))
                        || (service.IsActive && !string.IsNullOrWhiteSpace(area) && service.Area == area))
                        FenneraServices.Add(service);
                }
            }
            // IsServicesDisabled is updated only when the cache had entries, so an empty cache
            // leaves its previous value.
            if (lHasServices) IsServicesDisabled = FenneraServices.Count < 1;
        }

    }
}
