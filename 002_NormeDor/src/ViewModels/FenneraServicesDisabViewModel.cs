/*
 * Lists the services from the shared Services.AppFenneraServices.Instance cache that are not
 * hidden and not active, with duplicate descriptions removed. It lets the view open a service in
 * the in-app "web" page, show info, go home or sign in. The constructor fills FenneraServices from
 * whatever the cache already holds, and LoadFenneraServicesCommand reloads the cache and refills
 * the list. Opening a service that needs login first tries ExecuteLogin with no credentials. If
 * that gives no usable user, it raises IsLogin so that LoginCommand can finish with Username and
 * Password. Every command shares IsBusy, so a tap while another command runs is dropped.
 */
using NormeDor.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class FenneraServicesDisabViewModel : BaseViewModel
    {
        private string username = String.Empty;
        private string password = String.Empty;
        /// <summary>
        /// Holds the portal URL that ExecuteGoToWebCommand builds for a service that needs login.
        /// LoginCommand gets its target URL as a parameter and does not read this field.
        /// </summary>
        private string urlRedirect = String.Empty;
        /// <summary>
        /// True while a login is needed before navigation. ExecuteGoToWebCommand sets it when the
        /// login without credentials yields no usable user, and the login, close and home commands
        /// clear it.
        /// </summary>
        private bool isLogin = false;
        /// <summary>
        /// True only while LoadFenneraServicesCommand reloads the cache. It is reset in a finally
        /// block, so a failed reload does not leave it set.
        /// </summary>
        private bool isLoadFenneraServices = false;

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

        public bool IsLoadFenneraServices
        {
            get => isLoadFenneraServices;
            set => SetProperty(ref isLoadFenneraServices, value);
        }

        public ObservableCollection<TFenneraService> FenneraServices { get; set; }
        
        public ICommand GoToWebCommand { get; }
        public ICommand GoToInfoCommand { get; }
        public ICommand GoToHomeCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }
        public ICommand LoadFenneraServicesCommand { get; }

        public FenneraServicesDisabViewModel()
        {
            Title = "Funzionalità non disponibili";
            FenneraServices = new ObservableCollection<TFenneraService>();

            LoadFenneraService();

            GoToWebCommand = new Command<string>(async (string fenneraServiceID) => await ExecuteGoToWebCommand(fenneraServiceID));
            GoToInfoCommand = new Command<string>(async (string text) => await ExecuteGoToInfoCommand(text));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
            LoginCommand = new Command<string>(async (url) => await ExecuteLoginCommand(url));
            LoginCloseCommand = new Command(async () => await ExecuteLoginCloseCommand());
            LoadFenneraServicesCommand = new Command<string>(async (forceRefresh) => await ExecuteLoadFenneraServicesCommand(forceRefresh));
        }

        /// <summary>
        /// Resolves a service ID to a page: it finds the service in FenneraServices, builds the
        /// portal URL if the service needs login, and navigates to the "web" route with usertype=OP
        /// and the escaped URL.
        /// </summary>
        private async Task ExecuteGoToWebCommand(string fenneraServiceID)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                TFenneraService fenneraService = null;
                foreach (TFenneraService item in FenneraServices)
                {
                    // The string parameter is parsed at each comparison, so a non-numeric ID
                    // throws FormatException; the catch below handles it and shows its message.
                    if (item.ID == Int32.Parse(fenneraServiceID))
                    {
                        fenneraService = item;
                        break;
                    }
                }
                    

                // A missing ID, a blank URI or an inactive service all end in the same "not
                // available" toast. The catch also clears the portal cookies, as it does for any
                // failure in login or navigation.
                if (fenneraService == null || String.IsNullOrWhiteSpace(fenneraService.URI) || !fenneraService.IsActive)
                    throw new Exception("Funzionalità non disponibile");

                if (fenneraService.NeedLogin)
                {
                    // The portal base comes from the app resource "url_fennera_portal", with "/?"
                    // collapsed to "?" so that the service URI can go in front of the query
                    // string. Example: base "p/?a=1" becomes "p?a=1", and with URI "/s" the result
                    // is "p/s&a=1". A base without "?" simply gets the URI appended.
                    string urlportal = Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?", "?");
                    if (urlportal.Contains("?"))
                        UrlRedirect = urlportal.Substring(0, urlportal.IndexOf("?")) + fenneraService.URI + "&" + urlportal.Substring(urlportal.IndexOf("?") + 1);
                    else
                        UrlRedirect = urlportal + fenneraService.URI;

                    // This call passes no credentials. A non-empty SaxUserOP lets the page skip
                    // the login form; any other result sets IsLogin instead.
                    ISaxUser mySaxuser = await Services.Login.ExecuteLogin<SaxUserOP>();

                    if (mySaxuser is SaxUserOP && !mySaxuser.IsEmpty())
                    {
                        // Replace puts the user's PortalSessionID after each "?idsessione=" in the
                        // stored redirect. If the marker is absent, the URL goes through
                        // unchanged.
                        string redirectSessionID = urlRedirect.Replace("?idsessione=", "?idsessione=" + ((SaxUserOP)mySaxuser).PortalSessionID);
                        await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(redirectSessionID));
                    }
                    else
                    {
                        IsLogin = true;
                    }
                }
                else
                {
                    // Reads the field directly, so a service without login opens only when no
                    // login form is pending.
                    if (isLogin == false)
                    {
                        await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(fenneraService.URI));
                    }                    
                }

                return;
            }
            catch (Exception ex)
            {
                Services.CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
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
        /// Signs in with the bound Username and Password, then opens the url parameter with the new
        /// session ID placed after "?idsessione=". The result is cast to SaxUserOP, so any other
        /// type or null ends in the catch, which clears the portal cookies and shows the message.
        /// Password is cleared in every outcome.
        /// </summary>
        async Task ExecuteLoginCommand(string url)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                ISaxUser mySaxUser;
                mySaxUser = await Services.Login.ExecuteLogin<SaxUserOP>(username, password);

                IsLogin = false;
                string redirectSessionID = url.Replace("?idsessione=", "?idsessione=" + ((SaxUserOP)mySaxUser).PortalSessionID);

                await Shell.Current.GoToAsync("web?usertype=OP&url=" + Uri.EscapeDataString(redirectSessionID));
                return;
            }
            catch (Exception ex)
            {
                Services.CookieManagerPortalOP.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                Password = String.Empty;
                IsBusy = false;
            }
        }

        async Task ExecuteLoginCloseCommand()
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
                Username = String.Empty;
                Password = String.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// forceRefresh arrives as a string. TryParse accepts "true" or "false" in any case, and
        /// anything else, including null, leaves it false. The cache is reloaded only when forced
        /// or when it holds no services.
        /// </summary>
        async Task ExecuteLoadFenneraServicesCommand(string forceRefresh = "false")
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                bool isForceRefresh = false;

                Boolean.TryParse(forceRefresh, out isForceRefresh);

                if (isForceRefresh || Services.AppFenneraServices.Instance.FenneraServices.Count < 1)
                {
                    IsLoadFenneraServices = true;
                    // The inner finally resets IsLoadFenneraServices even when the reload throws.
                    // The exception then reaches the outer catch as a toast, and the list keeps
                    // its previous contents because LoadFenneraService is skipped.
                    try
                    {
                        await Services.AppFenneraServices.Instance.LoadFenneraServices(true);
                        LoadFenneraService();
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
        /// Rebuilds FenneraServices in place from the cache and skips hidden entries. It keeps only
        /// inactive services: with an empty area every inactive one qualifies, otherwise only those
        /// whose Area equals the given one. A service whose Descr is already listed is skipped, so
        /// the first entry with a given description wins. Both callers pass no area.
        /// </summary>
        void LoadFenneraService(string area = "")
        {
            FenneraServices.Clear();
            foreach (var fenneraService in Services.AppFenneraServices.Instance.FenneraServices)
            {
                if (fenneraService.IsHide) continue;
                if ((!fenneraService.IsActive && String.IsNullOrWhiteSpace(area)) ||
                    (!fenneraService.IsActive && !String.IsNullOrWhiteSpace(area) && fenneraService.Area == area))

                    if (FenneraServices.Where(x => x.Descr == fenneraService.Descr)?.Count() < 1)
                        FenneraServices.Add(fenneraService);
            }
        }

    }
}
