/*
 * Drives the home screen: it fills and runs an image carousel, loads the list of active services,
 * and exposes commands that navigate in Shell, open URLs in a browser, and log the two account
 * kinds (OP and Paz) in and out of their portal areas. All commands but the theme loader share the
 * base IsBusy flag, so while one runs any other returns at once. Login goes through a popup driven
 * by IsLogin, Username, Password and SaxUserType: portal, biometric and login/logout commands fill
 * these and open the popup, and LoginCommand or LoginCloseCommand closes it. The biometric toggles
 * run RegisterBiometricsCommand from their setters, and SetBiometrics re-reads the stored tokens
 * to bring the toggles back in line after each login or cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using CarouselView.FormsPlugin.Abstractions;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

using NormeDor.Models;
using static NormeDor.Models.Options;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using NormeDor.Views;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// View model of the home page; the constructor takes the page, whose status-bar effect the
    /// theme command sets, and the carousel control that the carousel engine drives.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        #region Variabili di classe
        /// <summary>
        /// Image names shown through LoginHandlerIcon: the account icon while the access panel is
        /// closed, the close icon while it is open.
        /// </summary>
        private const string ICON_SHOW_LOGIN_HANDLER = "ic_account_circle";
        private const string ICON_HIDE_LOGIN_HANDLER = "ic_close";
        #endregion Variabili di classe

        #region Specific pages events (DataBinding ?)
        /// <summary>
        /// True while SetBiometrics writes the biometric toggles. It starts true, so
        /// RegisterBiometricsCommand ignores toggle writes until the first read of the stored
        /// tokens has finished.
        /// </summary>
        private bool isBiometricsSettingUp = true;
        /// <summary>
        /// Set when the fingerprint check that enables biometrics succeeds; LoginCommand passes it
        /// to Login.ExecuteLogin, and LoginCommand and LoginCloseCommand clear it before calling
        /// SetBiometrics.
        /// </summary>
        private bool isBiometricsRegistration = false;
        private bool isLoginHandlerShow = false;
        /// <summary>
        /// Opening the access panel sets its title, locks the Shell flyout and shows the close
        /// icon. Closing it restores the empty title, the flyout and the account icon only when the
        /// login popup is not open, because while IsLogin is true the popup keeps its own title and
        /// locked flyout. These side effects run on every set, even when the value does not change,
        /// since the result of SetProperty is not checked.
        /// </summary>
        public bool IsLoginHandlerShow
        {
            get => isLoginHandlerShow;
            set
            {
                SetProperty(ref isLoginHandlerShow, value);

                if (isLoginHandlerShow)
                {
                    Title = "Gestione Accessi";
                    Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
                    LoginHandlerIcon = ICON_HIDE_LOGIN_HANDLER;
                    // LoginHandlerIcon is an auto-property with no change notification of its own,
                    // so the binding is told here by hand.
                    OnPropertyChanged(nameof(LoginHandlerIcon));
                }
                else
                {
                    if (!IsLogin)
                    {
                        Title = string.Empty;
                        Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
                        LoginHandlerIcon = ICON_SHOW_LOGIN_HANDLER;
                        OnPropertyChanged(nameof(LoginHandlerIcon));
                    }
                }
            }
        }
        /// <summary>
        /// Assigning the string works through ImageSource's implicit conversion, which treats it as
        /// a file image name.
        /// </summary>
        public ImageSource LoginHandlerIcon { get; set; } = ICON_SHOW_LOGIN_HANDLER;

        /// <summary>
        /// Username and alias of the stored OP user, shown in the access panel;
        /// ShowHideLoginHandlerCommand refreshes them from the store, and logout or opening the OP
        /// login popup clears them.
        /// </summary>
        private string usernameOP = string.Empty;
        public string UsernameOP
        {
            get => usernameOP;
            set => SetProperty(ref usernameOP, value);
        }

        /// <summary>
        /// Same as UsernameOP, for the stored Paz user.
        /// </summary>
        private string usernamePaz = string.Empty;
        public string UsernamePaz
        {
            get => usernamePaz;
            set => SetProperty(ref usernamePaz, value);
        }

        private string aliasOP = string.Empty;
        public string AliasOP
        {
            get => aliasOP;
            set => SetProperty(ref aliasOP, value);
        }

        private string aliasPaz = string.Empty;
        public string AliasPaz
        {
            get => aliasPaz;
            set => SetProperty(ref aliasPaz, value);
        }

        private bool isLogin = false;
        /// <summary>
        /// Opening the login popup sets the "Login" title, locks the flyout and puts the account
        /// icon back. Closing it clears the title and unlocks the flyout but leaves the icon as it
        /// is. Callers that open the popup then set IsLoginHandlerShow to false; as IsLogin is
        /// already true at that point, that setter leaves the popup's title and flyout alone.
        /// </summary>
        public bool IsLogin
        {
            get => isLogin;
            set
            {
                SetProperty(ref isLogin, value);

                if (isLogin)
                {
                    Title = "Login";
                    Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
                    LoginHandlerIcon = ICON_SHOW_LOGIN_HANDLER;
                    OnPropertyChanged(nameof(LoginHandlerIcon));
                }
                else
                {
                    Title = string.Empty;
                    Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
                }
            }
        }

        /// <summary>
        /// Heading of the login popup, set to the OP or Paz area text just before the popup opens.
        /// </summary>
        private string popupLoginTitle = string.Empty;
        public string PopupLoginTitle
        {
            get => popupLoginTitle;
            set => SetProperty(ref popupLoginTitle, value);
        }

        /// <summary>
        /// Placeholder of the popup's username entry, set per area before the popup opens.
        /// </summary>
        private string popupLoginUsernamePlaceholder = "Username";
        public string PopupLoginUsernamePlaceholder
        {
            get => popupLoginUsernamePlaceholder;
            set => SetProperty(ref popupLoginUsernamePlaceholder, value);
        }

        /// <summary>
        /// Bound to the popup entries. Username may be prefilled from a stored or portal user; a
        /// failed login keeps it, a successful one clears it.
        /// </summary>
        private string username = string.Empty;
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        /// <summary>
        /// Cleared in LoginCommand's finally block after every attempt and when the popup is
        /// cancelled.
        /// </summary>
        private string password = string.Empty;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        /// <summary>
        /// Tells LoginCommand what to log into. It holds either a bare type name ("SaxUserOP" or
        /// "SaxUserPaz"), which only logs in, or a target URI followed by '*' and the type name,
        /// which logs in and then opens that target.
        /// </summary>
        private string saxUserType = string.Empty;
        public string SaxUserType
        {
            get => saxUserType;
            set => SetProperty(ref saxUserType, value);
        }

        /// <summary>
        /// Every write, from the UI switch or from code, runs RegisterBiometricsCommand for the OP
        /// user. Command.Execute runs the async handler synchronously up to its first await, and
        /// the handler returns at once while IsBusy or isBiometricsSettingUp is set; that is how
        /// writes made inside SetBiometrics, or inside another running command, avoid starting a
        /// new registration or removal.
        /// </summary>
        private bool biometricsOP = false;
        public bool BiometricsOP
        {
            get => biometricsOP;
            set
            {
                SetProperty(ref biometricsOP, value);
                if (RegisterBiometricsCommand.CanExecute(true)) RegisterBiometricsCommand.Execute(true);
            }
        }

        /// <summary>
        /// Same as BiometricsOP, but runs RegisterBiometricsCommand with false, which selects the
        /// Paz user.
        /// </summary>
        private bool biometricsPaz = false;
        public bool BiometricsPaz
        {
            get => biometricsPaz;
            set
            {
                SetProperty(ref biometricsPaz, value);
                if (RegisterBiometricsCommand.CanExecute(false)) RegisterBiometricsCommand.Execute(false);
            }
        }

        /// <summary>
        /// Turned on by LoadFenneraService when the services list holds an entry described as
        /// "BiometricsLogin"; nothing in this class turns it off again.
        /// </summary>
        private bool biometricsActive = false;
        public bool BiometricsActive
        {
            get => biometricsActive;
            set => SetProperty(ref biometricsActive, value);
        }
        #endregion Specific pages events

        #region Variabili riferite a Fennera
        /// <summary>
        /// Holds active services only, rebuilt by LoadFenneraService. GoToPortalCommand looks
        /// services up here by ID, and LoginCommand checks it to recognise native targets.
        /// </summary>
        public ObservableCollection<TFenneraService> FenneraServices { get; set; }
        #endregion Variabili riferite a Fennera

        #region Legati al Pattern MVVM
        /// <summary>
        /// Each command wraps one Execute method below. All but LoadPageThemeCommand return at once
        /// if IsBusy is set and clear IsBusy in a finally block, so only one of them runs at a time
        /// and a tap during a running command is dropped.
        /// </summary>
        public ICommand CheckExpiryCommand { get; }
        public ICommand GoToWebCommand { get; }
        public ICommand GoToWebExternalCommand { get; }
        public ICommand GoToPortalCommand { get; }
        public ICommand GoToPageCommand { get; }
        public ICommand PushPageCommand { get; }
        public ICommand GoToContactCommand { get; }
        public ICommand GoToMapsCommand { get; }
        public ICommand ShowHideLoginHandlerCommand { get; }
        public ICommand RegisterBiometricsCommand { get; }
        public ICommand LoginLogoutOPCommand { get; }
        public ICommand LoginLogoutPazCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand LoginCloseCommand { get; }
        public ICommand LoadPageThemeCommand { get; }
        public ICommand StartCarouselEngineCommand { get; }
        public ICommand StopCarouselEngineCommand { get; }
        public ICommand FilaViaCommand { get; }
        #endregion Legati al Pattern MVVM

        #region Costruttori e Inizializzatori
        /// <summary>
        /// Sets up the carousel and the services list, creates the commands, then applies the page
        /// theme. SetBiometrics is queued on the main thread rather than awaited, since a
        /// constructor cannot await; the toggle setters it writes dereference
        /// RegisterBiometricsCommand, which is assigned further down, so it must not run before
        /// that assignment.
        /// </summary>
        public HomeViewModel(Page page, CarouselViewControl carouselViewControl)
        {
            Title = string.Empty;

            // Legge e prepara lo stato delle impronte digitali TRAMITE l'UI Thread
            // N.B.: Attenzione ! Assicurarsi che tutte le chiamate intrise fino a dentro alla dependency siano asincrone
            // altrimenti verrà seguito un esecuzione sincrona anche NON dichiarando il void qui sotto come "async"
            // (evitando di chiamare SetBiometrics prima del constructor della dependency in OnStart della MainApp)
            Device.BeginInvokeOnMainThread(async () =>
            {
                await SetBiometrics();
            });


            // Legge e prepara il carosello delle immagini
            List<string> CarouselImgs = new List<string>();
            // The list is filled before it is handed to the control, and its count is fixed from
            // here on: both this first start and StartCarouselEngineCommand use this count.
            FillCarouselImgs(CarouselImgs);
            carouselViewControl.ItemsSource = CarouselImgs;

            // Avviare manualmente all'interno della HomeViewModel il carousel (per non incaricare la HomePage stessa)
            CarouselEngine carouselEngine = new CarouselEngine();
            // This single engine instance is captured by the start and stop commands, so they
            // control the same running carousel.
            carouselEngine.Start(carouselViewControl, CarouselImgs.Count);

            // Legge i servizi disponibili per l'app
            FenneraServices = new ObservableCollection<TFenneraService>();
            // The load runs on a thread-pool task and is not awaited, so FenneraServices may still
            // be empty right after construction; GoToPortalCommand reloads the list itself before
            // looking anything up.
            _ = Task.Run(() => { LoadFenneraService(); });

            CheckExpiryCommand = new Command(async () => await ExecuteCheckExpiryCommand());
            GoToWebCommand = new Command<string>(async (url) => await ExecuteGoToWebCommand(url));
            GoToWebExternalCommand = new Command<string>(async (url) => await ExecuteGoToWebExternalCommand(url));
            GoToPortalCommand = new Command<string>(async (fenneraServiceID) => await ExecuteGoToPortalCommand(fenneraServiceID));
            GoToPageCommand = new Command<string>(async (pageRoute) => await ExecuteGoToPageCommand(pageRoute));
            PushPageCommand = new Command<Func<Page>>(async (funcPage) => await ExecutePushPageCommand(funcPage));
            GoToContactCommand = new Command(async () => await ExecuteGoToContactCommand());
            GoToMapsCommand = new Command(async () => await ExecuteGoToMapsCommand());
            ShowHideLoginHandlerCommand = new Command(async () => await ExecuteShowHideLoginHandlerCommand());
            RegisterBiometricsCommand = new Command<bool>(async (isUserOp) => await ExecuteRegisterBiometricsCommand(isUserOp));
            LoginLogoutOPCommand = new Command(async () => await ExecuteLoginLogoutOPCommand());
            LoginLogoutPazCommand = new Command(async () => await ExecuteLoginLogoutPazCommand());
            LoginCommand = new Command<string>(async (saxUserType) => await ExecuteLoginCommand(saxUserType));
            LoginCloseCommand = new Command(async () => await ExecuteLoginCloseCommand());
            // The page is captured so the theme command can reapply the status-bar effect to this
            // page whenever it is run.
            LoadPageThemeCommand = new Command(async () => await ExecuteLoadPageThemeCommand(page));
            // The constructor's control and the image count are captured. A control passed as the
            // command parameter replaces the control for that start, but the count still comes
            // from the list built above.
            StartCarouselEngineCommand =
                new Command<CarouselViewControl>(async (newCarouselViewControl) =>
                    await ExecuteStartCarouselEngineCommand(carouselEngine, carouselViewControl,
                        CarouselImgs.Count, newCarouselViewControl));
            StopCarouselEngineCommand = new Command(async () => await ExecuteStopCarouselEngineCommand(carouselEngine));

            FilaViaCommand = new Command(async () => await ExecuteFilaViaCommand());
            
            // Runs last, after every command exists. Execute does not wait for the async handler,
            // so the theme load may finish after the constructor has returned.
            if (LoadPageThemeCommand.CanExecute(null)) LoadPageThemeCommand.Execute(null);
        }



        /// <summary>
        /// Fattore utilizzato per evitare lo sfalsamento degli attivatori della seconda chiamata a SetBiometrics dopo la execute!
        /// </summary>
        private async Task SetBiometrics()
        {
            // Turns each biometric toggle on exactly when the stored OP or Paz user has a
            // non-blank token. The flag stays set across both awaits, so the toggle setters' calls
            // into RegisterBiometricsCommand return early instead of prompting; the finally block
            // clears it even when the store throws, and the exception then goes to the caller.
            isBiometricsSettingUp = true;
            try
            {
                SaxUserOP mySaxUserOP = new SaxUserOP();
                // Token is read from the same object afterwards, so the store is expected to fill
                // the passed object in place; a blank or missing token turns the toggle off.
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
                this.BiometricsOP = !string.IsNullOrWhiteSpace(mySaxUserOP.Token);

                SaxUserPaz mySaxUserPaz = new SaxUserPaz();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);
                this.BiometricsPaz = !string.IsNullOrWhiteSpace(mySaxUserPaz.Token);
            }
            finally
            {
                isBiometricsSettingUp = false;
            }
        }


        /// <summary>
        /// Reads the comma-separated "carousel_imgs" preset. For example "a.png, b.png,,c.png"
        /// gives a.png, b.png and c.png, since empty entries are dropped and each name is trimmed.
        /// A missing or blank preset gives the single image "img1.png"; a value made only of commas
        /// gives an empty list.
        /// </summary>
        public void FillCarouselImgs(List<string> carouselImgs)
        {
            if (!((App)Application.Current).PreSets.Strings.TryGetValue("carousel_imgs", out string m_carousel_imgs) ||
                string.IsNullOrWhiteSpace(m_carousel_imgs))
            {
                carouselImgs.Add("img1.png");
                return;
            }

            foreach (var img in m_carousel_imgs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                carouselImgs.Add(img.Trim());
        }
        #endregion Costruttori e Inizializzatori

        #region Command Routines
        /// <summary>
        /// Nel caso il WA sia stato installato in una data superiore alla scadenza, allora va terminato
        /// </summary>
        private async Task ExecuteCheckExpiryCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // A preset option turns the check off; returning here still runs the finally block
                // and clears IsBusy.
                if (((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.DISABLE_CHECK_EXPIRY)) return;

                // Only the outcome of the request matters. If it completes, the app carries on; a
                // RESTException is treated as the usage period having ended, and any other failure
                // as the server being unreachable, and both close the app after the alert. The
                // RESTException clause must stay before the general one, or it would never be
                // reached.
                await RESTClient.Instance.JsonRequestAsync_Optimized_OLD("get", Xamarin.Forms.Application.Current.Resources["url_webapi"].ToString() + "/normedor/checkexpiry/", null, null, "");
            }
            catch (RESTException)
            {
                await ((Page)Shell.Current).DisplayAlert("Attenzione", "Periodo di utilizzo dell'App terminato. L'App verrà arrestata.", "Ho capito");
                DependencyService.Get<ICloseApplication>().CloseApp();
            }
            catch (Exception)
            {
                await ((Page)Shell.Current).DisplayAlert("Attenzione", "Non è stato possibile contattare il server, pertanto l'App verrà arrestata.", "Ho capito");
                DependencyService.Get<ICloseApplication>().CloseApp();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteGoToWebCommand(string url)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The OP portal cookies are cleared on every call, before the URL is checked, so
                // even an empty URL clears them.
                CookieManagerPortalOP.Instance.ClearAllCookie();

                if (string.IsNullOrWhiteSpace(url))
                {
                    Toast.ShortAlert("Funzionalità non disponibile");
                    return;
                }
                // The ".pdf" suffix test is case-sensitive. A matching URL goes to the system
                // handler through Launcher, bypassing both the browser option and the in-app page.
                if (url.EndsWith(".pdf"))
                {
                    await Launcher.OpenAsync(new Uri(url));
                    return;
                }

                // The option chooses between the system browser, coloured with the app's Primary
                // and PrimaryText resources, and the in-app "web" route.
                if (((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.HOME_LINKS_INTO_EXTERNAL_BROWSER))
                {
                    await Browser.OpenAsync(url, new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Hide,
                        PreferredToolbarColor = ((Color)Xamarin.Forms.Application.Current.Resources["Primary"]),
                        PreferredControlColor = ((Color)Xamarin.Forms.Application.Current.Resources["PrimaryText"])
                    });
                }
                else
                {
                    // The URL travels as a query value of the Shell route, so it is escaped;
                    // otherwise its own '?' and '&' would break up the route's parameters.
                    await Shell.Current.GoToAsync($"web?url={Uri.EscapeDataString(url)}");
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
        private async Task ExecuteGoToWebExternalCommand(string url)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // A null or malformed URL makes the Uri constructor throw, and that ends as an
                // error toast like any other launch failure.
                await Launcher.OpenAsync(new Uri(url));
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
        private async Task ExecuteGoToPortalCommand(string fenneraServiceID)
        {
            if (IsBusy)
            {
                return;
            }
            // Declared before the try so that both catch blocks can see which account kind was in
            // use when the failure happened.
            string userType = string.Empty;
            IsBusy = true;

            try
            {
                // Reloaded synchronously, so the lookup sees the current active services even if
                // the constructor's background load has not finished yet.
                LoadFenneraService();

                TFenneraService fenneraService = null;
                // The ID is parsed once per compared service. A null or non-numeric ID throws on
                // the first comparison and ends as a toast from the general catch; with an empty
                // list no parse happens and the "not available" exception below is thrown.
                foreach (var saxService in this.FenneraServices)
                {
                    if (saxService.ID == int.Parse(fenneraServiceID))
                    {
                        fenneraService = saxService;
                        break;
                    }
                }

                // A missing or inactive service, or one without a URI, is reported through the
                // general catch as a toast.
                if (fenneraService == null || string.IsNullOrWhiteSpace(fenneraService.URI) || !fenneraService.IsActive)
                    throw new Exception("Funzionalità non disponibile");

                // The operator, territorial-services and utility areas use the OP account, the
                // client area uses Paz; any other area leaves userType empty, and then nothing is
                // opened and no message is shown.
                userType = fenneraService.Area == App.Consts.Area.OPERATORE || fenneraService.Area == App.Consts.Area.SERVIZI_TERRITORIALI || fenneraService.Area == App.Consts.Area.UTILITA_FENNERA ? "SaxUserOP" :
                        fenneraService.Area == App.Consts.Area.CLIENTE ? "SaxUserPaz" :
                        string.Empty;

                if (userType == "SaxUserOP")
                {
                    await GoToPortal<SaxUserOP>(fenneraService);
                }
                else if (userType == "SaxUserPaz")
                {
                    await GoToPortal<SaxUserPaz>(fenneraService);
                }
            }
            catch (PortalSessionException ex)
            {
                if (userType == "SaxUserOP")
                {
                    this.PopupLoginTitle = "Login Area Operatore";
                    this.PopupLoginUsernamePlaceholder = "Username di Fennera";
                    this.UsernameOP = string.Empty;
                    this.AliasOP = string.Empty;
                }
                else if (userType == "SaxUserPaz")
                {
                    this.PopupLoginTitle = "Login Area Cliente";
                    this.PopupLoginUsernamePlaceholder = "Codice Fiscale";
                    this.UsernamePaz = string.Empty;
                    this.AliasPaz = string.Empty;
                }
                this.IsLogin = true;
                this.IsLoginHandlerShow = false;

                Toast.ShortAlert(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure drops that account's portal cookies, so the next attempt
                // starts without the old session cookies.
                if (userType == "SaxUserOP")
                {
                    CookieManagerPortalOP.Instance.ClearAllCookie();
                }
                else if (userType == "SaxUserPaz")
                {
                    CookieManagerPortalPaz.Instance.ClearAllCookie();
                }

                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// ISaxUser object is expected to be valid
        /// </summary>
        private async Task GoToPortal<T>(TFenneraService fenneraService) where T : ISaxUser, new()
        {
            // Handles four cases: native or web service, each with or without login. Native
            // services are Shell routes, except that URIs containing App.Consts.PLEX_DNS open in
            // the system browser. For a native service that needs login the popup opens even when
            // Login.ExecuteLoginPortal returns a valid user; that user only prefills Username, and
            // LoginCommand later appends the credentials to the route.
            if (fenneraService.IsNative)
            {
                // ovvero devo autenticarme come OP / Paz
                if (fenneraService.NeedLogin)
                {
                    // se l'utente di tipo specificato (hard-coded) è già loggato utilizzo i dati del db altrimenti password e username vuoti
                    SaxUserType = fenneraService.URI + (typeof(T) == typeof(SaxUserOP) ? "*SaxUserOP" : typeof(T) == typeof(SaxUserPaz) ? "*SaxUserPaz" : string.Empty);

                    var user = await Login.ExecuteLoginPortal<T>();
                    // The `is T` test is also false for null, so a null result leaves Username
                    // untouched.
                    if (user is T && !user.IsEmpty()) this.Username = user.Username;

                    if (typeof(T) == typeof(SaxUserOP))
                    {
                        this.PopupLoginTitle = "Login Area Operatore";
                        this.PopupLoginUsernamePlaceholder = "Username di Fennera";
                        this.UsernameOP = string.Empty;
                        this.AliasOP = string.Empty;
                    }
                    else if (typeof(T) == typeof(SaxUserPaz))
                    {
                        this.PopupLoginTitle = "Login Area Cliente";
                        this.PopupLoginUsernamePlaceholder = "Codice Fiscale";
                        this.UsernamePaz = string.Empty;
                        this.AliasPaz = string.Empty;
                    }
                    this.IsLogin = true;
                    this.IsLoginHandlerShow = false;
                }
                else
                {
                    // devo andare direttamente
                    if (fenneraService.URI.Contains(App.Consts.PLEX_DNS))
                        await Browser.OpenAsync(fenneraService.URI, BrowserLaunchMode.SystemPreferred);
                    else
                        await Shell.Current.GoToAsync(fenneraService.URI);
                }
            }
            else
            {
                // ovvero devo utilizzare lo switch per utilizzare il web link via login
                if (fenneraService.NeedLogin)
                {
                    var url_login = Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?", "?");
                    if (url_login.Contains("?"))
                        SaxUserType = url_login.Substring(0, url_login.IndexOf("?")) + fenneraService.URI + "&" + url_login.Substring(url_login.IndexOf("?") + 1)
                            + (typeof(T) == typeof(SaxUserOP) ? "*SaxUserOP" : typeof(T) == typeof(SaxUserPaz) ? "*SaxUserPaz" : string.Empty);
                    else
                        SaxUserType = url_login + fenneraService.URI + (typeof(T) == typeof(SaxUserOP) ? "*SaxUserOP" : typeof(T) == typeof(SaxUserPaz) ? "*SaxUserPaz" : string.Empty);

                    var user = await Login.ExecuteLoginPortal<T>();
                    // A valid user opens the target at once with its session; otherwise the login
                    // popup takes over below.
                    if (user is T && !user.IsEmpty())
                    {
                        // Inserts the user's portal session ID after each "?idsessione=" in the
                        // string, then cuts off the "*type" suffix to get the real URL. The casts
                        // go through object because C# does not allow a direct cast from the type
                        // parameter T to a class type.
                        string uri = this.SaxUserType.Replace("?idsessione=", "?idsessione=" +
                            (user is SaxUserOP ? ((SaxUserOP)(object)user).PortalSessionID : user is SaxUserPaz ? ((SaxUserPaz)(object)user).PortalSessionID : string.Empty));
                        if (uri.Contains("*")) uri = uri.Remove(uri.IndexOf("*"));

                        if (((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.HOME_LINKS_INTO_EXTERNAL_BROWSER))
                        {
                            await Browser.OpenAsync(uri, new BrowserLaunchOptions
                            {
                                LaunchMode = BrowserLaunchMode.SystemPreferred,
                                TitleMode = BrowserTitleMode.Hide,
                                PreferredToolbarColor = ((Color)Xamarin.Forms.Application.Current.Resources["Primary"]),
                                PreferredControlColor = ((Color)Xamarin.Forms.Application.Current.Resources["PrimaryText"])
                            });
                        }
                        else
                        {
                            // The usertype value comes from the user's runtime type, falling back
                            // to UserTypes.NONE.
                            await Shell.Current.GoToAsync($"web?usertype={(user is SaxUserOP ? UserTypes.OP : user is SaxUserPaz ? UserTypes.PAZ : UserTypes.NONE)}&url={Uri.EscapeDataString(uri)}");
                        }
                    }
                    else
                    {
                        // Without a valid user the popup opens for this account kind; LoginCommand
                        // then logs in and opens the URL kept in SaxUserType.
                        if (typeof(T) == typeof(SaxUserOP))
                        {
                            this.PopupLoginTitle = "Login Area Operatore";
                            this.PopupLoginUsernamePlaceholder = "Username di Fennera";
                            this.UsernameOP = string.Empty;
                            this.AliasOP = string.Empty;
                        }
                        else if (typeof(T) == typeof(SaxUserPaz))
                        {
                            this.PopupLoginTitle = "Login Area Cliente";
                            this.PopupLoginUsernamePlaceholder = "Codice Fiscale";
                            this.UsernamePaz = string.Empty;
                            this.AliasPaz = string.Empty;
                        }
                        this.IsLogin = true;
                        this.IsLoginHandlerShow = false;
                    }
                }
                else
                {
                    // Services without login open directly. Outside PLEX_DNS they go to the in-app
                    // web page, which receives usertype "OP" only for SaxUserOP and "Paz" for
                    // every other type.
                    if (fenneraService.URI.Contains(App.Consts.PLEX_DNS))
                        await Browser.OpenAsync(fenneraService.URI, BrowserLaunchMode.SystemPreferred);
                    else
                        if (typeof(T) == typeof(SaxUserOP))
                            await Shell.Current.GoToAsync($"web?usertype=OP&url={Uri.EscapeDataString(fenneraService.URI)}");
                        else if (typeof(T) == typeof(SaxUserPaz))
                            await Shell.Current.GoToAsync($"web?usertype=Paz&url={Uri.EscapeDataString(fenneraService.URI)}");
                        else
                            await Shell.Current.GoToAsync($"web?usertype=Paz&url={Uri.EscapeDataString(fenneraService.URI)}");
                }
            }
        }
        private async Task ExecuteGoToPageCommand(string pageRoute)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The route is passed to Shell unchanged; an unknown route throws and ends as an
                // error toast.
                await Shell.Current.GoToAsync(pageRoute);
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

        private async Task ExecutePushPageCommand(Func<Page> funcPage)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The page is built by the factory only here, after the busy check passes; a null
                // factory is reported as an error toast.
                if (funcPage is null)
                {
                    throw new ArgumentNullException(nameof(funcPage));
                }

                await Shell.Current.Navigation.PushAsync(funcPage());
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
        private async Task ExecuteGoToContactCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The leading "//" makes this an absolute Shell route, which replaces the
                // navigation stack instead of pushing onto it.
                await Shell.Current.GoToAsync("//contact");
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
        private async Task ExecuteGoToMapsCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // More than one placemark opens the "multigeo" page; exactly one opens the
                // platform maps app at that placemark's address, labelled with its name. With no
                // placemarks the [0] access throws IndexOutOfRangeException, which ends as an
                // error toast.
                if (((App)Application.Current).PreSets.Placemarks.Length > 1)
                    await Shell.Current.GoToAsync("multigeo");
                else
                    await Map.OpenAsync(new Xamarin.Essentials.Placemark()
                    {
                        CountryName = ((App)Application.Current).PreSets.Placemarks[0].CountryName,
                        AdminArea = ((App)Application.Current).PreSets.Placemarks[0].AdminArea,
                        Thoroughfare = ((App)Application.Current).PreSets.Placemarks[0].Thoroughfare,
                        Locality = ((App)Application.Current).PreSets.Placemarks[0].Locality,
                    },
                    new MapLaunchOptions()
                    {
                        Name = ((App)Application.Current).PreSets.Placemarks[0].Name,
                    }
                    );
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
        private async Task ExecuteShowHideLoginHandlerCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // While the login popup is open the panel cannot be toggled; the return still runs
                // the finally block.
                if (isLogin) return;

                // Aggiorno ad ogni apertura del pannello (utilizzato su Bacheca Comunicazioni e HomePage-MyHeader)
                SaxUserOP mySaxUserOP = new SaxUserOP();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
                if (!mySaxUserOP.IsEmpty())
                {
                    this.UsernameOP = mySaxUserOP.Username;
                    this.AliasOP = mySaxUserOP.Alias;
                }

                SaxUserPaz mySaxUserPaz = new SaxUserPaz();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);
                if (!mySaxUserPaz.IsEmpty())
                {
                    this.UsernamePaz = mySaxUserPaz.Username;
                    this.AliasPaz = mySaxUserPaz.Alias;
                }

                // Goes through the property, so its setter updates the title, the flyout and the
                // icon.
                this.IsLoginHandlerShow = !this.isLoginHandlerShow;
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
        /// <summary>
        /// Runs when a biometric toggle changes. Switching one on asks for a fingerprint; switching
        /// it off asks for confirmation and then unregisters the stored user's token. A failed scan
        /// or a declined removal puts the toggle back, and that write re-enters this command
        /// through the setter, which returns at once because IsBusy is still set.
        /// </summary>
        private async Task ExecuteRegisterBiometricsCommand(bool isUserOp)
        {
            if (IsBusy)
            {
                return;
            }
            // Toggle writes made by SetBiometrics mirror stored state, so they must not prompt for
            // a fingerprint or a removal.
            if (isBiometricsSettingUp)
            {
                // sono all'interno della SetBiometrics()
                return;
            }
            IsBusy = true;

            try
            {
                if (isUserOp)
                {
                    // The backing field already holds the new value, because the setter calls
                    // SetProperty before running this command.
                    if (this.biometricsOP)
                    {
                        var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration("Fennera Biometrics", "Accedi utilizzando le impronte digitali"));
                        if (result.Authenticated)
                            this.isBiometricsRegistration = true;
                        else
                        {
                            this.isBiometricsRegistration = false;
                            this.BiometricsOP = false;
                        }
                    }
                    else
                    {
                        if (await Shell.Current.DisplayAlert("Attenzione", "Sei veramente sicuro di voler rimuovere l'accesso tramite impronte digitali?", "Sì", "No"))
                        {
                            SaxUserOP mySaxUserOP = new SaxUserOP();
                            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
                            await Login.ExecuteUnregisterTokenLogin(mySaxUserOP);
                        }
                        else
                            this.BiometricsOP = !this.BiometricsOP;
                    }
                }
                else
                {
                    if (this.biometricsPaz)
                    {
                        var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration("Fennera Biometrics", "Accedi utilizzando le impronte digitali"));
                        if (result.Authenticated)
                            this.isBiometricsRegistration = true;
                        else
                        {
                            this.isBiometricsRegistration = false;
                            this.BiometricsPaz = false;
                        }
                    }
                    else
                    {
                        if (await Shell.Current.DisplayAlert("Attenzione", "Sei veramente sicuro di voler rimuovere l'accesso tramite impronte digitali?", "Sì", "No"))
                        {
                            SaxUserPaz mySaxUserPaz = new SaxUserPaz();
                            await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);
                            await Login.ExecuteUnregisterTokenLogin(mySaxUserPaz);
                        }
                        else
                            this.BiometricsPaz = !this.BiometricsPaz;
                    }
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


            // This step sits after the finally block, so IsBusy is already false and
            // LoginLogoutOPCommand can run. An OP user not yet stored reaches the login popup
            // through that command; a stored one gets the popup prefilled with its username and
            // SaxUserType "SaxUserOP". Either way LoginCommand then logs in with
            // isBiometricsRegistration set.
            if (isBiometricsRegistration)
            {
                if (isUserOp)
                {
                    SaxUserOP mySaxUserOP = new SaxUserOP();
                    await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
                    if (mySaxUserOP.IsEmpty() && LoginLogoutOPCommand.CanExecute(null))
                        LoginLogoutOPCommand.Execute(null);
                    else
                    {
                        this.PopupLoginTitle = "Login Area Operatore";
                        this.PopupLoginUsernamePlaceholder = "Username di Fennera";
                        this.UsernameOP = string.Empty;
                        this.AliasOP = string.Empty;
                        this.SaxUserType = "SaxUserOP";
                        this.Username = mySaxUserOP.Username;
                        this.IsLogin = true;
                        this.IsLoginHandlerShow = false;
                    }
                }
                else
                {
                    // Same as the OP branch above, for the Paz user and LoginLogoutPazCommand.
                    SaxUserPaz mySaxUserPaz = new SaxUserPaz();
                    await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);
                    if (mySaxUserPaz.IsEmpty() && LoginLogoutPazCommand.CanExecute(null))
                        LoginLogoutPazCommand.Execute(null);
                    else
                    {
                        this.PopupLoginTitle = "Login Area Cliente";
                        this.PopupLoginUsernamePlaceholder = "Codice Fiscale";
                        this.UsernamePaz = string.Empty;
                        this.AliasPaz = string.Empty;
                        this.SaxUserType = "SaxUserPaz";
                        this.Username = mySaxUserPaz.Username;
                        this.IsLogin = true;
                        this.IsLoginHandlerShow = false;
                    }
                }
            }
        }
        /// <summary>
        /// Acts as login when no OP user is stored, opening the popup for a bare "SaxUserOP" login,
        /// and as logout otherwise, after the user confirms.
        /// </summary>
        private async Task ExecuteLoginLogoutOPCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                SaxUserOP mySaxUserOP = new SaxUserOP();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserOP);
                if (mySaxUserOP.IsEmpty())
                {
                    this.PopupLoginTitle = "Login Area Operatore";
                    this.PopupLoginUsernamePlaceholder = "Username di Fennera";
                    this.UsernameOP = string.Empty;
                    this.AliasOP = string.Empty;
                    this.SaxUserType = "SaxUserOP";
                    this.IsLogin = true;
                    this.IsLoginHandlerShow = false;
                }
                else
                {
                    if (await Shell.Current.DisplayAlert("Logout", "Sei veramente sicuro di voler effettuare il Logout dall'Area Operatore?", "Sì", "No"))
                    {
                        // The token is unregistered with the stored user's data before that user
                        // is removed from the store. Setting BiometricsOP to false re-enters
                        // RegisterBiometricsCommand through the setter, which returns because
                        // IsBusy is set.
                        if (this.BiometricsOP)
                        {
                            await Login.ExecuteUnregisterTokenLogin(mySaxUserOP);
                            this.BiometricsOP = false;
                        }

                        await DependencyService.Get<IStore<ISaxUser>>().RemoveItemAsync(mySaxUserOP);

                        CookieManagerPortalOP.Instance.ClearAllCookie();

                        this.UsernameOP = string.Empty;
                        this.AliasOP = string.Empty;
                        Toast.ShortAlert("Logout Operatore Effettuato");

                        // The login popup is not open here, so closing the panel also restores the
                        // title, the flyout and the account icon.
                        this.IsLoginHandlerShow = false;
                    }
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
        /// <summary>
        /// Same flow as the OP command, for the Paz user, its biometric toggle and its portal
        /// cookies.
        /// </summary>
        private async Task ExecuteLoginLogoutPazCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                SaxUserPaz mySaxUserPaz = new SaxUserPaz();
                await DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(mySaxUserPaz);
                if (mySaxUserPaz.IsEmpty())
                {
                    this.PopupLoginTitle = "Login Area Cliente";
                    this.PopupLoginUsernamePlaceholder = "Codice Fiscale";
                    this.UsernamePaz = string.Empty;
                    this.AliasPaz = string.Empty;
                    this.SaxUserType = "SaxUserPaz";
                    this.IsLogin = true;
                    this.IsLoginHandlerShow = false;
                }
                else
                {
                    if (await Shell.Current.DisplayAlert("Logout", "Sei veramente sicuro di voler effettuare il Logout dall'Area Cliente?", "Sì", "No"))
                    {
                        if (this.BiometricsPaz)
                        {
                            await Login.ExecuteUnregisterTokenLogin(mySaxUserPaz);
                            this.BiometricsPaz = false;
                        }

                        await DependencyService.Get<IStore<ISaxUser>>().RemoveItemAsync(mySaxUserPaz);

                        CookieManagerPortalPaz.Instance.ClearAllCookie();

                        this.UsernamePaz = string.Empty;
                        this.AliasPaz = string.Empty;
                        Toast.ShortAlert("Logout Cliente Effettuato");

                        this.IsLoginHandlerShow = false;
                    }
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

        /// <summary>
        /// Logs in with the popup's Username and Password for the target held in SaxUserType. A
        /// bare type name only logs in and updates that area's name and alias; any other value is
        /// split into target and type, the user logs in, and the target opens with the new session.
        /// </summary>
        private async Task ExecuteLoginCommand(string saxUserType)
        {
            if (IsBusy)
            {
                return;
            }
            string userType = string.Empty;
            IsBusy = true;

            try
            {
                ISaxUser user = null;

                switch (saxUserType)
                {
                    case "SaxUserOP":
                        // The backing fields are passed as they are, along with the flag set by a
                        // successful fingerprint check.
                        user = await Login.ExecuteLogin<SaxUserOP>(this.username, this.password, this.isBiometricsRegistration);
                        this.UsernameOP = user.Username;
                        this.AliasOP = ((SaxUserOP)user).Alias;
                        Toast.ShortAlert("Login Operatore Effettuato");
                        break;
                    case "SaxUserPaz":
                        user = await Login.ExecuteLogin<SaxUserPaz>(this.username, this.password, this.isBiometricsRegistration);
                        this.UsernamePaz = user.Username;
                        this.AliasPaz = ((SaxUserPaz)user).Alias;
                        Toast.ShortAlert("Login Cliente Effettuato");
                        break;
                    default:
                        // For example "//svc*SaxUserPaz" splits into "//svc" and "SaxUserPaz". A
                        // value with no '*', or with a '*' inside the target, gives a count other
                        // than two and the login is refused; a null parameter reaches this branch
                        // and fails on Split, ending in the catch.
                        string[] saxUserTypeSplit = saxUserType.Split(new char[] { '*' });
                        if (saxUserTypeSplit.Length != 2) throw new Exception("Insufficent params");

                        string uri = saxUserTypeSplit[0];
                        userType = saxUserTypeSplit[1];
                        if (userType == "SaxUserOP")
                        {
                            user = await Login.ExecuteLogin<SaxUserOP>(this.username, this.password, this.isBiometricsRegistration);
                        }
                        else if (userType == "SaxUserPaz")
                        {
                            user = await Login.ExecuteLogin<SaxUserPaz>(this.username, this.password, this.isBiometricsRegistration);
                        }
                        else
                        {
                            // An unknown type leaves user null, so the session insertion below
                            // adds an empty string.
                            user = null;
                        }

                        // The popup is closed before navigating to the target.
                        this.IsLogin = false;

                        uri = uri.Replace("?idsessione=", "?idsessione=" +
                        (user is SaxUserOP ? ((SaxUserOP)user).PortalSessionID : user is SaxUserPaz ? ((SaxUserPaz)user).PortalSessionID : string.Empty));
                        if (uri.Contains("*")) uri = uri.Remove(uri.IndexOf("*"));

                        // A native service with exactly this URI is opened as a Shell route
                        // carrying the escaped username and password as query values; other
                        // targets follow the browser option, as in GoToWebCommand.
                        if (this.FenneraServices.Any(x => x.IsNative && x.URI == uri))
                        {
                            await Shell.Current.GoToAsync(uri + "?saxuserusername=" + Uri.EscapeDataString(user.Username) + "&saxuserpassword=" + Uri.EscapeDataString(user.Password));
                        }
                        else if (((App)Application.Current).PreSets.Options.GetOption<bool>(Keyword.HOME_LINKS_INTO_EXTERNAL_BROWSER))
                        {
                            await Browser.OpenAsync(uri, new BrowserLaunchOptions
                            {
                                LaunchMode = BrowserLaunchMode.SystemPreferred,
                                TitleMode = BrowserTitleMode.Hide,
                                PreferredToolbarColor = ((Color)Xamarin.Forms.Application.Current.Resources["Primary"]),
                                PreferredControlColor = ((Color)Xamarin.Forms.Application.Current.Resources["PrimaryText"])
                            });
                        }
                        else
                        {
                            await Shell.Current.GoToAsync($"web?usertype={(user is SaxUserOP ? UserTypes.OP : user is SaxUserPaz ? UserTypes.PAZ : UserTypes.NONE)}&url={Uri.EscapeDataString(uri)}");
                        }
                        break;
                }

                // L'utente potrebbe aver commutato la propria modalità di accesso tramite biometria
                // indipendentemente dal menu, pertanto le impostazioni visualizzate vanno ricaricate
                this.isBiometricsRegistration = false;
                await this.SetBiometrics();


                // Reached only on success, so after a failed login the popup stays open with the
                // username still filled in, while the finally block still clears the password.
                this.Username = string.Empty;
                this.IsLogin = false;
            }
            catch (Exception ex)
            {
                // userType is set only in the target branch, so only failures of a target login
                // drop that account's portal cookies.
                if (userType == "SaxUserOP") CookieManagerPortalOP.Instance.ClearAllCookie();
                else if (userType == "SaxUserPaz") CookieManagerPortalPaz.Instance.ClearAllCookie();
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                this.Password = string.Empty;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Cancels the login popup. The finally block clears the credentials and re-reads the
        /// stored tokens, so a toggle switched on for a login that was then cancelled falls back to
        /// off when no token is stored.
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
                this.SaxUserType = string.Empty;
                this.IsLogin = false;

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                this.Username = string.Empty;
                this.Password = string.Empty;

                // Legge lo stato delle impronte digitali (di ogni tipo di utente dell'app) in caso fosse stato modificato durante l'esecuzione precedente
                this.isBiometricsRegistration = false;
                await this.SetBiometrics();

                IsBusy = false;
            }
        }
        /// <summary>
        /// Has no IsBusy guard, so it runs even while another command is busy. The page's effects
        /// are all cleared before the status-bar effect is added, so after each run that effect is
        /// the only one on the page; its colour is taken from the PrimaryDark resource.
        /// </summary>
        private async Task ExecuteLoadPageThemeCommand(Page page)
        {
            try
            {
                Theme myTheme = new Theme();
                await DependencyService.Get<IStore<Theme>>().GetItemAsync(myTheme);

                page.Effects.Clear();
                NormeDor.Services.StatusBarEffect.SetBackgroundColor((Color)Application.Current.Resources["PrimaryDark"]);
                page.Effects.Add(new NormeDor.Services.StatusBarEffect());
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
        }

        /// <summary>
        /// Starts the shared engine on the supplied control, or on the constructor's control when
        /// none is given, with the image count taken from the constructor's list.
        /// </summary>
        private async Task ExecuteStartCarouselEngineCommand(CarouselEngine carouselEngine, CarouselViewControl carouselViewControl, int carouselMaxItem,
            CarouselViewControl newCarouselViewControl = null)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                CarouselViewControl availableCarouselViewControl = null;
                if (newCarouselViewControl != null) availableCarouselViewControl = newCarouselViewControl;
                else availableCarouselViewControl = carouselViewControl;

                carouselEngine.Start(availableCarouselViewControl, carouselMaxItem);
                await Task.CompletedTask;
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
        private async Task ExecuteStopCarouselEngineCommand(CarouselEngine carouselEngine)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Stops the same engine instance that the constructor and
                // StartCarouselEngineCommand started.
                carouselEngine.Stop();
                await Task.CompletedTask;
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

        private async Task ExecuteFilaViaCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The "filavia" route is handed to Shell as is; a navigation failure ends as an
                // error toast.
                await Shell.Current.GoToAsync($"filavia");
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
        #endregion Command Routines

        #region Private Methods

        /// <summary>
        /// Rebuilds FenneraServices from the app-wide list, keeping only active services. The
        /// "BiometricsLogin" check runs on every service, active or not, and can only turn
        /// BiometricsActive on. The constructor's background task and GoToPortalCommand both call
        /// this, so both rebuild the same collection.
        /// </summary>
        private void LoadFenneraService()
        {
            FenneraServices.Clear();
            foreach (TFenneraService x in AppFenneraServices.Instance.FenneraServices)
            {
                if (x.IsActive)
                {
                    FenneraServices.Add(x);
                }
                if (x.Descr == "BiometricsLogin") this.BiometricsActive = true;
            }
        }
        #endregion Private Methods
    }
}
