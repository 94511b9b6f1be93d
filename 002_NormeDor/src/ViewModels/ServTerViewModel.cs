/*
 * Shows the territorial-services entries from the shared AppFenneraServices cache and opens the
 * one the user picks. The constructor fills FenneraServices from the cache right away, and
 * LoadFenneraServicesCommand reloads the cache, then refills the list, when asked to or when the
 * cache is empty. For a service that needs a portal login, GoToWebCommand builds UrlRedirect and
 * tries a portal session first, then the fingerprint with a stored token, then raises IsLogin for
 * a manual login that LoginCommand finishes with Username and Password. Each command returns at
 * once while IsBusy is set, so a second tap is ignored while one is running.
 */
using NormeDor.Models;
using NormeDor.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class ServTerViewModel : BaseViewModel
    {
        private string username = string.Empty;
        private string password = string.Empty;
        private string urlRedirect = string.Empty;
        /// <summary>
        /// Raised when neither a portal session nor the fingerprint signs the user in; the home,
        /// login and login-close commands lower it again.
        /// </summary>
        private bool isLogin = false;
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
        public string UrlRedirect
        {
            get => urlRedirect;
            set => SetProperty(ref urlRedirect, value);
        }
        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }
        private bool isLoadFenneraServices = false;
        /// <summary>
        /// Written only by LoadFenneraService, and only when the shared cache holds entries; true
        /// means that none of them passed the area filter.
        /// </summary>
        private bool isServicesDisabled = false;
        public bool IsLoadFenneraServices
        {
            get => isLoadFenneraServices;
            set => SetProperty(ref isLoadFenneraServices, value);
        }
        public bool IsServicesDisabled
        {
            get => isServicesDisabled;
            set => SetProperty(ref isServicesDisabled, value);
        }

        public ICommand GoToWebCommand { get; }
        public ICommand GoToInfoCommand { get; }
        public ICommand GoToHomeCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }
        public ICommand LoadFenneraServicesCommand { get; }
        public ObservableCollection<TFenneraService> FenneraServices { get; set; }
        /// <summary>
        /// Fills the list from whatever the cache holds before any command exists; nothing is
        /// fetched here, so an empty cache leaves the list empty until LoadFenneraServicesCommand
        /// runs.
        /// </summary>
        public ServTerViewModel()
        {
            Title = "Servizi Territoriali";

            FenneraServices = new ObservableCollection<TFenneraService>();
            LoadFenneraService(App.Consts.Area.SERVIZI_TERRITORIALI);

            GoToWebCommand = new Command<string>(async (string fenneraServiceID) =>
                await ExecuteGoToWebCommand(fenneraServiceID)
            );

            GoToInfoCommand = new Command<string>(async (string text) =>
                await ExecuteGoToInfoCommand(text)
            );

            GoToHomeCommand = new Command(async () =>
                await ExecuteGoToHomeCommand()
            );

            LoginCommand = new Command<string>(async (string url) =>
                await ExecuteLoginCommand(url)
            );

            LoginCloseCommand = new Command(async () =>
                await ExecuteLoginCloseCommand()
            );

            LoadFenneraServicesCommand = new Command<string>(async (string forceRefresh) =>
                await ExecuteLoadFenneraServicesCommand(forceRefresh)
            );
        }


        /// <summary>
        /// Returns true only when the user exists, has a non-blank Token and passes the fingerprint
        /// prompt; then the token goes into Password for LoginCommand. Any other outcome raises
        /// IsLogin and returns false.
        /// </summary>
        private async Task<bool> CheckBioToken(ISaxUser aSaxUser)
        {
            var lBioLogin = false;
            if (aSaxUser != null && !(string.IsNullOrWhiteSpace(aSaxUser.Token)))
            {
                var authResult = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Fennera Biometrics", "Accedi utilizzando le impronte digitali"));
                if (authResult.Authenticated)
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


        /// <summary>
        /// Finds the service by ID and then takes one of three routes: a Shell route for native
        /// services, the web page with a portal session for services that need a login, or the bare
        /// URI otherwise.
        /// </summary>
        private async Task ExecuteGoToWebCommand(string fenneraServiceID)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            var bioLogin = false;
            try
            {
                TFenneraService fenneraService = null;
                // int.Parse runs on each pass, and a non-numeric ID throws FormatException, which
                // ends in the general catch below.
                foreach (TFenneraService s in FenneraServices)
                {
                    if (s.ID == int.Parse(fenneraServiceID))
                    {
                        fenneraService = s;
                        break;
                    }
                }
                // A missing, URI-less or inactive service becomes an ordinary exception, so the
                // user gets its message as a toast and the portal cookies are cleared.
                if (fenneraService == null || string.IsNullOrWhiteSpace(fenneraService.URI) || !(fenneraService.IsActive))
                {
                    throw new Exception("Funzionalità non disponibile");
                }
                if (fenneraService.IsNative)
                {
                    await Shell.Current.GoToAsync(fenneraService.URI);
                }
                else
                {
                    if (fenneraService.NeedLogin)
                    {
                        // The portal address has "/?" folded to "?" and the service URI placed
                        // before its query. For example "P/?idsessione=" with URI "/s?a=1" becomes
                        // "P?idsessione=" and then "P/s?a=1&idsessione=".
                        var urlPortal = Xamarin.Forms.Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?", "?");
                        if (urlPortal.Contains("?"))
                        {
                            UrlRedirect = urlPortal.Substring(0, urlPortal.IndexOf("?")) + fenneraService.URI + "&" + urlPortal.Substring(urlPortal.IndexOf("?") + 1);
                        }
                        else
                        {
                            UrlRedirect = urlPortal + fenneraService.URI;
                        }
                        var saxUserOP = await Login.ExecuteLoginPortal<SaxUserOP>() as SaxUserOP;
                        if (saxUserOP is SaxUserOP && !(saxUserOP.IsEmpty()))
                        {
                            // The Replace changes the URL only where it holds the literal
                            // "?idsessione=" marker.
                            var loginUrl = urlRedirect.Replace("?idsessione=", "?idsessione=" + saxUserOP.PortalSessionID);
                            await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(loginUrl));
                        }
                        else
                        {
                            // With no portal session, the fingerprint is tried; on success the
                            // login runs after the finally block below.
                            bioLogin = await CheckBioToken(saxUserOP);
                        }
                    }
                    else if (!isLogin)
                    {
                        await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(fenneraService.URI));
                    }
                }
            }
            catch (PortalSessionException error)
            {
                Toast.ShortAlert(error.Message);
                try
                {
                    var saxUserOP = await Login.ExecuteLogin<SaxUserOP>() as SaxUserOP;
                    if (saxUserOP is SaxUserOP && !(saxUserOP.IsEmpty()))
                    {
                        Username = saxUserOP.Username;
                    }
                    bioLogin = await CheckBioToken(saxUserOP);
                }
                catch (Exception ex)
                {
                    Toast.ShortAlert(ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other failure drops the portal cookies, so the next attempt does not reuse a
                // broken session.
                CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
            // Runs after the finally block on purpose: IsBusy is already false here, otherwise
            // ExecuteLoginCommand would hit its IsBusy guard and return without logging in.
            if (bioLogin && LoginCommand.CanExecute(UrlRedirect))
            {
                LoginCommand.Execute(UrlRedirect);
            }
        }

        private async Task ExecuteGoToInfoCommand(string text)
        {
            if (IsBusy)
            {
                return;
            }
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
        private async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (IsLogin)
                {
                    IsLogin = false;
                }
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

        /// <summary>
        /// Logs in with the typed or fingerprint-supplied credentials and swaps the portal session
        /// ID into the URL's "?idsessione=" marker before opening the web route.
        /// </summary>
        private async Task ExecuteLoginCommand(string url)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var saxUserOP = await Login.ExecuteLogin<SaxUserOP>(username, password, false);
                IsLogin = false;
                var loginUrl = url.Replace("?idsessione=", "?idsessione=" + ((SaxUserOP)saxUserOP).PortalSessionID);
                await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(loginUrl));
            }
            catch (Exception ex)
            {
                CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                // Password is cleared on success as well as on failure, so a token filled in by
                // CheckBioToken is not kept after one attempt.
                Password = string.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Hides the login and clears both credentials; the finally block clears them even if
        /// lowering IsLogin throws.
        /// </summary>
        private async Task ExecuteLoginCloseCommand()
        {
            if (IsBusy)
            {
                return;
            }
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
                Username = string.Empty;
                Password = string.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// The string argument comes from the view; the cache is reloaded only when it parses as
        /// true or when the cache is empty.
        /// </summary>
        private async Task ExecuteLoadFenneraServicesCommand(string forceRefresh = "false")
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                bool forceRefreshBool = false;
                // An unparsable or null value leaves forceRefreshBool false, so the reload happens
                // only if the cache is empty.
                bool.TryParse(forceRefresh, out forceRefreshBool);
                if (forceRefreshBool || AppFenneraServices.Instance.FenneraServices.Count < 1)
                {
                    IsLoadFenneraServices = true;
                    // The inner finally lowers IsLoadFenneraServices before the outer catch shows
                    // any load error.
                    try
                    {
                        await AppFenneraServices.Instance.LoadFenneraServices(true);
                        LoadFenneraService(App.Consts.Area.SERVIZI_TERRITORIALI);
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
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the visible list from the shared cache. An entry is kept when it is not hidden,
        /// is active, and either the area argument is blank or its Area matches.
        /// </summary>
        private void LoadFenneraService(string area = "")
        {
            // Read from the shared cache, not the local list, so an unloaded cache leaves
            // IsServicesDisabled unchanged rather than reporting no services.
            bool prevFenneraServiceLoaded = AppFenneraServices.Instance.FenneraServices.Count > 0;
            FenneraServices.Clear();
            foreach (TFenneraService s in AppFenneraServices.Instance.FenneraServices)
            {
                if (!s.IsHide)
                {
                    // && binds before ||, so this reads (active and blank area) or (active and
                    // non-blank area and same Area).
                    if (s.IsActive && string.IsNullOrWhiteSpace(area) || s.IsActive && !string.IsNullOrWhiteSpace(area) && s.Area == area)
                    {
                        FenneraServices.Add(s);
                    }
                }
            }
            if (prevFenneraServiceLoaded)
            {
                IsServicesDisabled = FenneraServices.Count < 1;
            }
        }
    }
}
