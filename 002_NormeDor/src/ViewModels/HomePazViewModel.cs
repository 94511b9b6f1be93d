/*
 * Backs the client-area home screen: it keeps a filtered, observable copy of the services held by
 * AppFenneraServices and turns a tapped service ID into in-app navigation, a browser launch or a
 * login flow. Services that need login first ask Login for a portal user. When that user carries a
 * token and a fingerprint check passes, the token becomes Password and LoginCommand runs with
 * UrlRedirect once IsBusy is cleared. Otherwise IsLogin is raised so the view can collect
 * credentials, and LoginCommand then logs in and routes to chat or a web page. Every command
 * checks and sets IsBusy, so a command started while another runs returns at once.
 */
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class HomePazViewModel : BaseViewModel
    {
        private string username = string.Empty;
        private string password = string.Empty;
        private string urlRedirect = string.Empty;
        /// <summary>
        /// Raised by CheckBioToken whenever fingerprint login is not possible; cleared by the
        /// login, close and home commands.
        /// </summary>
        private bool isLogin;
        private bool isLoadFenneraServices;    
        /// <summary>
        /// True only when the shared service list had entries but none passed the client-area
        /// filter in LoadFenneraService.
        /// </summary>
        private bool isServicesDisabled;    
        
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

        public bool IsServicesDisabled
        {
            get => isServicesDisabled;
            set => SetProperty(ref isServicesDisabled, value);
        }

        public ObservableCollection<TFenneraService> FenneraServices { get; set; }

        public ICommand GoToWebCommand { get; }
        public ICommand GoToInfoCommand { get; }
        public ICommand GoToHomeCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }
        public ICommand LoadFenneraServicesCommand { get; }

        public HomePazViewModel(Xamarin.Forms.Page selectLoginPage, string chatPageName, string videoChatPageName)
        {
            Title = "Area Cliente";
            FenneraServices = new ObservableCollection<TFenneraService>();
            // Fills the list synchronously from whatever AppFenneraServices already holds;
            // fetching from the server happens only in LoadFenneraServicesCommand.
            LoadFenneraService(App.Consts.Area.CLIENTE);
            GoToWebCommand = new Command<string>(async (fenneraServiceID) => await ExecuteGoToWebCommand(fenneraServiceID, selectLoginPage));
            GoToInfoCommand = new Command<string>(async (text) => await ExecuteGoToInfoCommand(text));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
            LoginCommand = new Command<string>(async (url) => await ExecuteLoginCommand(url, chatPageName, videoChatPageName));
            LoginCloseCommand = new Command(async () => await ExecuteLoginCloseCommand());
            LoadFenneraServicesCommand = new Command<string>(async (forceRefresh) => await ExecuteLoadFenneraServicesCommand(forceRefresh));       
        }
        
        /// <summary>
        /// Returns true only when the user has a non-blank token and the fingerprint prompt
        /// succeeds, in which case the token is stored as Password for LoginCommand; every other
        /// case, including a null user, sets IsLogin instead.
        /// </summary>
        private async Task<bool> CheckBioToken(ISaxUser aSaxUser)
        {
            bool lBioLogin = false;

            if (aSaxUser != null && !String.IsNullOrWhiteSpace(aSaxUser.Token))
            {
                var result = await
                                CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(
                                                                            "Fennera Biometrics",
                                                                            "Accedi utilizzando le impronte digitali"));

                if (result.Authenticated)
                {
                    this.Password = aSaxUser.Token;
                    lBioLogin = true;
                }
                else
                {
                    this.IsLogin = true;
                }
            }
            else
            {
                this.IsLogin = true;
            }

            return lBioLogin;
        }
                
        private async Task ExecuteGoToWebCommand(string fenneraServiceID, Page selectLoginPage)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            bool bioLogin = false;
            try
            {
                TFenneraService currentFenneraService = null;
                // The string command parameter is parsed to an int and compared with each service
                // ID; the first match is used.
                foreach (TFenneraService x in FenneraServices)
                {
                    if (x.ID == Int32.Parse(fenneraServiceID))
                    {
                        currentFenneraService = x;
                        break;
                    }
                }

                // A missing, URI-less or inactive service lands in the generic catch below, which
                // clears portal cookies and shows the message.
                if (currentFenneraService == null || String.IsNullOrWhiteSpace(currentFenneraService.URI) || !currentFenneraService.IsActive) throw new Exception("Funzionalità non disponibile");

                if (currentFenneraService.IsNative)
                {
                    if (currentFenneraService.NeedLogin)
                    {
                        // For native services UrlRedirect is the raw service URI, which
                        // LoginCommand later treats as a special route name or a web URL.
                        this.UrlRedirect = currentFenneraService.URI;
                        SaxUserPaz lTempSaxUser = (await (Login.ExecuteLoginPortal<SaxUserPaz>()) as SaxUserPaz);
                        if (lTempSaxUser is SaxUserPaz && !lTempSaxUser.IsEmpty())
                        {
                            Username = lTempSaxUser.Username;
                        }
                        bioLogin = await this.CheckBioToken(lTempSaxUser);
                    }
                    else
                    {
                        // The literal URI "selectlogin" pushes the page passed to the constructor
                        // instead of being used as a route.
                        if (currentFenneraService.URI == "selectlogin")
                        {
                            await Shell.Current.Navigation.PushAsync(selectLoginPage);
                        }
                        else
                        {
                            // URIs containing PLEX_DNS open in the system browser; any other
                            // native URI is used as a Shell route.
                            if (currentFenneraService.URI.Contains(App.Consts.PLEX_DNS))
                            {
                                await Browser.OpenAsync(currentFenneraService.URI, BrowserLaunchMode.SystemPreferred);
                            }
                            else
                            {
                                await Shell.Current.GoToAsync(currentFenneraService.URI);
                            }
                        }
                    }
                }
                else
                {
                    if (currentFenneraService.NeedLogin)
                    {
                        // The portal base has "/?" collapsed to "?", and the service URI is
                        // spliced in before its query. For example, base "p/?x=1" and URI
                        // "/s?idsessione=" give "p/s?idsessione=&x=1".
                        var urlPortaleFennera = Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?","?");

                        if (urlPortaleFennera.Contains("?"))
                        {
                            this.UrlRedirect = urlPortaleFennera.Substring(0, urlPortaleFennera.IndexOf("?")) + currentFenneraService.URI + "&" + urlPortaleFennera.Substring(urlPortaleFennera.IndexOf("?") + 1);
                        }
                        else
                        {
                            this.UrlRedirect = urlPortaleFennera + currentFenneraService.URI;
                        }

                        SaxUserPaz lTempSaxUser = (await (Login.ExecuteLoginPortal<SaxUserPaz>()) as SaxUserPaz);
                        // With a usable portal user the session ID is injected into the idsessione
                        // parameter and the page opens directly; otherwise the flow falls back to
                        // fingerprint or manual login.
                        if (lTempSaxUser is SaxUserPaz && !lTempSaxUser.IsEmpty())
                        {
                            var loginUrl = this.urlRedirect.Replace("?idsessione=", "?idsessione=" + lTempSaxUser.PortalSessionID);
                            await Shell.Current.GoToAsync("web?usertype=Paz&url=" + Uri.EscapeDataString(loginUrl));
                        }
                        else
                        {
                            bioLogin = await this.CheckBioToken(lTempSaxUser);
                        }
                    }
                    else
                    {
                        if (currentFenneraService.URI.Contains(App.Consts.PLEX_DNS))
                        {
                                await Browser.OpenAsync(currentFenneraService.URI, BrowserLaunchMode.SystemPreferred);                            
                        }
                        else
                        {
                            await Shell.Current.GoToAsync("web?usertype=Paz&url=" + Uri.EscapeDataString(currentFenneraService.URI));
                        }
                    }
                }
            }
            catch (PortalSessionException ex)
            {
                Toast.ShortAlert(ex.Message);

                try
                {
                    SaxUserPaz lTempSaxUser = (await (Login.ExecuteLogin<SaxUserPaz>()) as SaxUserPaz);
                    if (lTempSaxUser is SaxUserPaz && !lTempSaxUser.IsEmpty())
                    {
                        Username = lTempSaxUser.Username;
                    }
                    bioLogin = await this.CheckBioToken(lTempSaxUser);
                }
                catch (Exception exRetry)
                {
                    Toast.ShortAlert(exRetry.Message);
                }
            }
            catch (Exception ex)
            {
                // Any other failure clears the portal cookies so the next attempt starts without
                // the old session.
                CookieManagerPortalPaz.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
                        
            // Runs after the finally block on purpose: ExecuteLoginCommand returns immediately
            // while IsBusy is true, so it must be invoked only after the flag is reset.
            if (bioLogin == true)
            {
                if (LoginCommand.CanExecute(urlRedirect))
                {
                    LoginCommand.Execute(urlRedirect);
                }
            }
        }

        private async Task ExecuteGoToInfoCommand(string text)
        {
            if (IsBusy)
                return;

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
                return;

            IsBusy = true;

            try
            {
                if (IsLogin) this.IsLogin = false;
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

        private async Task ExecuteLoginCommand(string url, string chatPageName, string videoChatPageName)
        {
            if (IsBusy)
                return;
            
            IsBusy = true;

            try
            {
                    // Uses the backing fields, so the credentials are whatever the login form or
                    // CheckBioToken left in Username and Password.
                    SaxUserPaz saxUser = (await (Login.ExecuteLogin<SaxUserPaz>(this.username, this.password, false)) as SaxUserPaz);

                    // The login form is hidden only if ExecuteLogin returns; if it throws, IsLogin
                    // keeps its current value.
                    this.IsLogin = false;

                    //Paz
                    var fenneraServiceUri = url.Replace("?idsessione=", "?idsessione=" + saxUser.PortalSessionID);

                    //Chat 
                    if (fenneraServiceUri == "chatpaz")
                    {
                        // The chat lookup authenticates with the credentials returned by the
                        // login, and its "ref" entry becomes the chat URI; a null result leaves
                        // the user on the current page.
                        var chatResult = await RESTClient.Instance.JsonRequestAsync<Dictionary<string, string>>(RESTClient.HTTPMETHOD.GET, Application.Current.Resources["url_webapi"].ToString() + "/api/v1.0/chat/firstvalidchat/", null, new SaxUserPaz(saxUser.Username, saxUser.Password));
                        if (chatResult != null)
                        {
                            await Shell.Current.GoToAsync(chatPageName + "?saxuserusername=" + Uri.EscapeDataString(username) + "&saxuserpassword=" + Uri.EscapeDataString(password) + "&usertype=" + Uri.EscapeDataString(UserTypes.PAZ) + "&urichat=" + Uri.EscapeDataString(chatResult["ref"]));
                        }
                    }
                    else

                    //Colloquio Medico
                    if (fenneraServiceUri == "videochatpaz")
                    {
                        // The exception goes to the catch below, so the cookies are cleared and
                        // the message is toasted.
                        throw new Exception("Funzionalità non disponibile");
                    }
                    else
                    {
                        //Altro contenuto
                        await Shell.Current.GoToAsync("web?usertype=Paz&url=" + Uri.EscapeDataString(fenneraServiceUri));
                    }
            }
            catch (Exception ex)
            {
                CookieManagerPortalPaz.Instance.ClearAllCookie();
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                // Password is wiped on every outcome, including a token copied in by
                // CheckBioToken, so each login needs fresh input or a new fingerprint check.
                this.Password = string.Empty;
                IsBusy = false;
            }
        }

        private async Task ExecuteLoginCloseCommand()
        {
            if (IsBusy)
                return;
            
            IsBusy = true;

            try
            {
                this.IsLogin = false;
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                // Closing the form discards both credentials whatever happens in the try block.
                this.Username = string.Empty;
                this.Password = string.Empty;
                IsBusy = false;
            }
        }

        private async Task ExecuteLoadFenneraServicesCommand(string forceRefresh = "false")
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                bool forceRefreshBool = false;
                // When parsing fails, the value stays false: null or "yes" both fall back to the
                // cached list, and only "true" in any letter case forces a reload.
                Boolean.TryParse(forceRefresh, out forceRefreshBool);

                // A reload happens when it is forced or the shared list is empty, so the first
                // call after start-up fetches even without forcing.
                if (forceRefreshBool || AppFenneraServices.Instance.FenneraServices.Count < 1)
                {
                    this.IsLoadFenneraServices = true;
                    try
                    {
                        await AppFenneraServices.Instance.LoadFenneraServices(true);
                        LoadFenneraService(App.Consts.Area.CLIENTE);
                    }
                    finally
                    {
                        // The inner finally resets the loading indicator even when the fetch
                        // throws; the exception then reaches the outer catch.
                        this.IsLoadFenneraServices = false;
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

        void LoadFenneraService(string area = "")
        {
            // Counts the shared source list, not the filtered collection, before the collection is
            // rebuilt.
            var oldCount = AppFenneraServices.Instance.FenneraServices.Count;

            // The collection is cleared and refilled in place, so views bound to FenneraServices
            // see the changes instead of a new object.
            FenneraServices.Clear();

            foreach (TFenneraService fenneraService in AppFenneraServices.Instance.FenneraServices)
            {
                if (!fenneraService.IsHide)
                {
                    // The condition reduces to: active, and either no area is requested or the
                    // service's Area equals it. Hidden services are skipped first.
                    if ((fenneraService.IsActive && String.IsNullOrWhiteSpace(area)) || (fenneraService.IsActive && !String.IsNullOrWhiteSpace(area) && fenneraService.Area == area))
                    {
                        FenneraServices.Add(fenneraService);
                    }
                }
            }

            // If the source list was empty, for example before the first fetch, IsServicesDisabled
            // is left unchanged instead of reporting that there are no services.
            if (oldCount > 0) this.IsServicesDisabled = FenneraServices.Count < 1;
        }
    }
}
