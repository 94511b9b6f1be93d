using System.Linq;
using NormeDor.Models;
using NormeDor.ViewModels;
using NormeDor.Views;
using StandIn;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    // Home is built but never shown: its first appearance runs the licence check, which closes the app.
    public class HomeTests : AppTest
    {
        public HomeTests(ServerFixture server) : base(server) { }


        HomePage home;
        HomeViewModel Vm => (HomeViewModel)home.BindingContext;
        App App => (App)Phone.App;

        void Home()
        {
            Launch("//imc");
            home = Phone.Ui(() => new HomePage());
            Phone.Ui(() => Renderer.Current.Render(home));
        }

        T El<T>(string text, int n = 0, Page page = null) where T : Element =>
            Phone.Ui(() => Screen.Collect(page ?? home).Where(x => x.Element is T && x.Text.Contains(text)).ElementAt(n).Element as T);

        void Login(int area, string user, string password, bool openHandler = true)
        {
            if (openHandler) Phone.Tap(home.ToolbarItems[0]);
            if (area >= 0) Phone.Tap(El<Button>("'Login'", area));
            Phone.Type(El<Entry>("[Entry]"), user);
            Phone.Type(El<Entry>("(Password)"), password);
            Phone.Tap(El<Button>("'Accedi'"));
        }

        string Stored(string key) => SecureStorage.GetAsync("User_" + key).Result;

        [Fact]
        public void HomeLinksOpenWebPageBrowserLauncherOrToastWhenEmpty()
        {
            Home();
            Phone.Tap(El<Button>("VISITA IL NOSTRO SITO"));
            Assert.Equal("https://www.example.org/poliambulatorio", ((UrlWebViewSource)Phone.Find<WebView>("WebViewMain").Source).Url);
            Phone.Tap(El<Button>("(over 'Powered by')"));
            Assert.Equal("https://www.fennera.it", ((UrlWebViewSource)Phone.Find<WebView>("WebViewMain").Source).Url);
            Phone.Tap(El<Button>("AREA CLIENTE"));
            Assert.IsType<HomePazPage>(Phone.CurrentPage);
            Phone.Ui(() => Vm.GoToWebCommand.Execute(""));
            Assert.True(Toasted("Funzionalità non disponibile"));
            Phone.Ui(() => Vm.GoToWebCommand.Execute("https://www.example.org/listino.pdf"));
            App.PreSets.Options.SetOption(Options.Keyword.HOME_LINKS_INTO_EXTERNAL_BROWSER, true);
            Phone.Tap(El<ImageButton>("ic_logo"));
            Assert.Contains(("launcher", "https://www.example.org/listino.pdf"), Phone.Shown);
            Assert.Contains(Phone.Shown, s => s.Kind == "browser" && s.Text.StartsWith("https://www.example.org/poliambulatorio"));
        }

        [Fact]
        public void ShowHideButtonAppearsOnceItsCatalogueServiceIsActive()
        {
            Launch("//imc");
            App.PreSets.Options.SetOption(Options.Keyword.HOME_BUTTONS_SHOWHIDE, "Fila Via");
            var hiddenAtFirst = Phone.Ui(() => { home = new HomePage(); return home.FindByName<Grid>("ButtonsGrid").Children.OfType<Button>().Single(b => b.Text == "FILA VIA").IsVisible; });
            Assert.False(hiddenAtFirst);
            Assert.True(Phone.WaitUntil(() => Screen.Collect(home).Any(x => x.Text == "[Button] 'FILA VIA'")));
            Phone.Tap(El<Button>("FILA VIA"));
            Assert.IsType<FilaViaPage>(Phone.CurrentPage);
        }

        [Fact]
        public void PortalLinkOpensItsServiceOnceAndAsksLoginWhereNeeded()
        {
            Home();
            Phone.Ui(() => Vm.GoToPortalCommand.Execute("14"));
            Assert.Equal("https://example.org/prenotazioni", ((UrlWebViewSource)Phone.Find<WebView>("WebViewMain").Source).Url);
            Assert.Equal(2, Phone.Ui(() => Shell.Current.Navigation.NavigationStack.Count));
            Phone.Ui(() => Vm.GoToPortalCommand.Execute("12"));
            Assert.Equal("Login Area Cliente", Vm.PopupLoginTitle);
            Login(-1, "RSSMRA80A01H501U", "Paziente1!", openHandler: false);
            string url = null;
            Assert.True(Phone.WaitUntil(() => (url = (Shell.Current.CurrentPage?.FindByName("WebViewMain") as WebView)?.Source is UrlWebViewSource u ? u.Url : null)?.Contains("referti") == true));
            Assert.Matches(@"^http://127\.0\.0\.1:5080/portal/referti/\?idsessione=[^&]+&", url);
            Phone.Ui(() => Vm.GoToPortalCommand.Execute("30"));
            Assert.Equal("Login Area Operatore", Vm.PopupLoginTitle);
            Login(-1, "op.verdi", "Operatore1!", openHandler: false);
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is SpeechToTextPage));
            Assert.Equal("op.verdi", ((SpeechToTextViewModel)Phone.CurrentPage.BindingContext).Username);
        }

        [Fact]
        public void ContactSendsEmailOrDialsAndAsksForEveryField()
        {
            Launch("//contact");
            var send = El<Button>("(over 'Invia')", page: Phone.CurrentPage);
            Phone.Type(El<Entry>("(Nome)", page: Phone.CurrentPage), "Mario");
            Phone.Tap(send);
            Assert.True(Toasted("Compilare tutti i campi"));
            Phone.Type(El<Entry>("(Oggetto)", page: Phone.CurrentPage), "Informazioni");
            Phone.Type(El<Editor>("[Editor]", page: Phone.CurrentPage), "Vorrei un appuntamento");
            Phone.Tap(send);
            Assert.Contains(("email", "A: info@example.org\nOggetto: Informazioni\n\nVorrei un appuntamento\n\nInviato dall'app di Mario."), Phone.Shown.Select(s => (s.Kind, s.Text.Replace("\r", ""))));
            App.PreSets.Options.SetOption(Options.Keyword.CONTACT_ENABLE_PHONE_DISABLE_EMAIL, true);
            var phonePage = Phone.Ui(() => new ContactPage());
            Phone.Tap(El<Button>("0541", page: phonePage));
            Assert.Contains(("dialer", "+39 0541 000000"), Phone.Shown);
        }

        [Fact]
        public void FindUsListsThePlacesThenOpensTheMap()
        {
            Home();
            Phone.Tap(El<Button>("(over 'Raggiungici')"));
            var place = El<Button>("Sede di Riccione", page: Phone.CurrentPage);
            Assert.Equal("#FF1E88A8", Phone.Ui(() => ((Android.Widget.TextView)Renderer.Current.GetNative(place)).GetCompoundDrawables()[0].Tint is int t ? new Android.Graphics.Color(t).ToString() : null));
            Phone.Tap(place);
            Assert.Contains(Phone.Shown, s => s.Kind == "map" && s.Text.Contains("Riccione"));
            typeof(PreSetsApp).GetProperty("Placemarks").SetValue(App.PreSets, App.PreSets.Placemarks.Take(1).ToArray());
            Phone.Tap(El<Button>("(over 'Raggiungici')"));
            Assert.Contains(Phone.Shown, s => s.Kind == "map" && s.Text.Contains("Rimini"));
        }

        [Fact]
        public void ThemePaintsTheBarsAndTheCarouselMovesUntilTapped()
        {
            Home();
            var window = FOG.Droid.MainActivity.Instance.Window;
            Assert.Equal("#FF0F5E78", window.StatusBarColor.ToString());
            Assert.Equal("#FF0F5E78", window.NavigationBarColor.ToString());
            var user = Phone.Ui(() => ((Grid)home.Content).Children.OfType<NormeDor.Views.Components.PopupLogin>().Single().FindByName<Entry>("MyEntryUser"));
            Phone.Ui(() => Assert.Equal("#FF0F5E78", ((Android.Widget.TextView)Renderer.Current.GetNative(user)).HighlightColor.ToString()));
            var carousel = home.FindByName<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>("HomeCarouselView");
            Assert.True(Phone.WaitUntil(() => carousel.Position == 1, 8000));
            Phone.Ui(() => Vm.StartCarouselEngineCommand.Execute(carousel)); // as the page's next appearing does
            Assert.True(Phone.WaitUntil(() => carousel.Position != 1, 8000));
            Assert.Equal(2, carousel.Position);
            Phone.Tap(El<Image>("img"));
            Assert.NotNull(Phone.Ui(() => El<Image>("img").GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command));
            System.Threading.Thread.Sleep(5500);
            var stopped = carousel.Position;
            Assert.False(Phone.WaitUntil(() => carousel.Position != stopped, 6000));
        }

        [Fact]
        public void OperatorLoginChecksItsFieldsAndStoresTheUser()
        {
            Home();
            Login(0, "", "x");
            Assert.True(Toasted("Errore: Inserire l'Username"));
            Login(-1, "op.verdi", "", openHandler: false);
            Assert.True(Toasted("Errore: Inserire la Password"));
            Login(-1, "op.verdi", "Sbagliata1!", openHandler: false);
            Assert.True(Toasted("Errore: Credenziali d'accesso errate. Riprovare"));
            Login(-1, "op.verdi", "Operatore1!", openHandler: false);
            Assert.True(Toasted("Login Operatore Effettuato"));
            Assert.Contains("\"Username\":\"op.verdi\"", Stored("SaxUserOP"));
            Assert.False(Vm.IsLogin);
        }

        [Fact]
        public void PatientLogsInByUpperCasedFiscalCodeThenLogsOut()
        {
            Home();
            Login(1, "rssmra80a01h501u", "Paziente1!");
            Assert.True(Toasted("Login Cliente Effettuato"));
            Assert.Contains("\"Username\":\"RSSMRA80A01H501U\"", Stored("SaxUserPaz"));
            Phone.Tap(home.ToolbarItems[0]);
            Assert.NotNull(El<Label>("RSSMRA80A01H501U"));
            Phone.Tap(El<Button>("'Logout'"));
            Assert.Contains(User.Asked, a => a.Prompt.EndsWith("Sei veramente sicuro di voler effettuare il Logout dall'Area Cliente?"));
            Assert.True(Toasted("Logout Cliente Effettuato"));
            Assert.Null(Stored("SaxUserPaz"));
        }

        [Fact]
        public void FingerprintSwitchRegistersTheTokenAndRemovesIt()
        {
            Home();
            Answer = (kind, prompt, choices) => kind == "fingerprint" ? "yes" : choices?.FirstOrDefault();
            Phone.Tap(home.ToolbarItems[0]);
            Assert.True(Phone.WaitUntil(() => Screen.Collect(home).Any(x => x.Element is Switch)));
            Phone.Set(El<Switch>("[Switch]"), "on");
            Assert.Contains(User.Asked, a => a.Kind == "fingerprint");
            Assert.True(Vm.IsLogin);
            Login(-1, "op.verdi", "Operatore1!", openHandler: false);
            Assert.True(Toasted("Login Operatore Effettuato"));
            Assert.Matches("\"Token\":\"[^\"]+\"", Stored("SaxUserOP"));
            Phone.Tap(home.ToolbarItems[0]);
            Phone.Set(El<Switch>("[Switch]"), "off");
            Assert.Contains(User.Asked, a => a.Prompt.EndsWith("Sei veramente sicuro di voler rimuovere l'accesso tramite impronte digitali?"));
            Assert.True(Phone.WaitUntil(() => Stored("SaxUserOP").Contains("\"Token\":\"\"") || Stored("SaxUserOP").Contains("\"Token\":null")));
        }

        [Fact]
        public void BackKeyClosesTheOpenPopup()
        {
            Home();
            Phone.Tap(home.ToolbarItems[0]);
            Assert.True(Phone.Ui(() => home.SendBackButtonPressed()));
            Assert.False(Vm.IsLoginHandlerShow);
        }

        [Fact]
        public void ConnectionWatcherToastsLossAndRecovery()
        {
            Launch("//imc");
            Phone.Network(false);
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Any(s => s.Text.StartsWith("Connessione ad internet persa")), 15000));
            System.Threading.Thread.Sleep(6000); // off for a whole 5.5 s poll: the toast may come from an earlier app's watcher, stopped but still polling once
            var before = Phone.Shown.Count;
            Phone.Network(true);
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Skip(before).Any(s => s.Text == "Connessione ad internet recuperata"), 15000));
        }
    }
}
