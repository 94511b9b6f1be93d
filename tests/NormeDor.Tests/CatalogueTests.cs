using System;
using System.Linq;
using FenneraServer;
using NormeDor.Services;
using NormeDor.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class CatalogueTests : AppTest
    {
        public CatalogueTests(ServerFixture server) : base(server) { }

        Element At(string text) => Phone.Ui(() => Screen.Collect(Phone.CurrentPage).First(x => x.Text.Contains(text)).Element);

        bool Shows(string text) => Phone.WaitUntil(() => Phone.Text().Contains(text));

        void Open(string service) { Assert.True(Shows(service)); Phone.Tap(At("(over '" + service)); }

        void LogIn(string userHint, string user, string pwd)
        {
            if (user != null) Phone.Type(At(userHint), user);
            Phone.Type(At("(Password)"), pwd);
            Phone.Tap(At("'Accedi'"));
        }

        void Back() { Phone.Go(".."); Assert.True(Phone.WaitUntil(() => !(Phone.CurrentPage is WebPage))); }

        [Fact]
        public void OperatorAreaOpensThePortalAfterAWrongPasswordAndAsksALoginWhenTheSessionExpired()
        {
            Launch("//homeop");
            Open("Cartella Clinica");
            Assert.DoesNotContain("Video Consulto", Phone.Text());
            Assert.Contains("ic_lock", Phone.Text());
            Phone.Tap(At("ic_info"));
            Assert.Contains(User.Asked, a => a.Kind == "alert" && a.Prompt.Contains("Consulta la cartella clinica"));
            Open("Cartella Clinica");
            LogIn("(Username di Fennera)", "op.verdi", "Sbagliata1!");
            Assert.True(Toasted("Credenziali d'accesso errate. Riprovare"));
            LogIn(null, null, "Operatore1!");
            Assert.True(Shows("WebView http://127.0.0.1:5080/portal/cartellaclinica/?idsessione="));
            Assert.DoesNotContain("?idsessione=&", Phone.Text());
            Assert.True(Phone.Back());
            Assert.IsType<WebPage>(Phone.CurrentPage);
            Back();
            try
            {
                FenneraServerHost.Now = () => DateTime.Now.AddHours(2);
                Open("Cartella Clinica");
                Assert.True(Toasted("Sessione scaduta. Effettuare nuovamente il login."));
                Assert.True(Shows("'op.verdi' (Username di Fennera)"));
            }
            finally { FenneraServerHost.Now = () => DateTime.Now; }
        }

        [Fact]
        public void ClientAreaDispatchesEachKindOfService()
        {
            Launch("//homepaz");
            Open("Pre Triage COVID19");
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is SelectLoginPage));
            Back();
            Open("Fila Via");
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is FilaViaPage));
            Back();
            Open("Prenotazioni");
            Assert.True(Shows("WebView https://example.org/prenotazioni"));
            Back();
            Open("Referti Online");
            LogIn("(Codice Fiscale)", "RSSMRA80A01H501U", "Paziente1!");
            Assert.True(Shows("WebView http://127.0.0.1:5080/portal/referti/?idsessione="));
        }

        [Fact]
        public void TerritorialServicesOpenNativeRoutesAndThePortalOnceWithAStoredSession()
        {
            Launch("//servter");
            Open("Televisita");
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is VideoChatPage));
            Back();
            Open("Assistenza Domiciliare");
            LogIn("(Codice Fiscale)", "op.verdi", "Operatore1!");
            Assert.True(Shows("WebView http://127.0.0.1:5080/portal/adi/?idsessione="));
            Back();
            Open("Assistenza Domiciliare");
            Assert.True(Shows("WebView http://127.0.0.1:5080/portal/adi/?idsessione="));
            Assert.Equal(2, Phone.Ui(() => Shell.Current.Navigation.NavigationStack.Count));
        }

        [Fact]
        public void UtilityLoginOpensItsPageAndAddsTheUnavailableServicesToTheFlyoutAtTheNextStart()
        {
            var data = ServerFixture.TempFolder("normedor-phone-");
            Phone = PhoneApi.Launch("//saxutilities", User, data);
            Phone.OpenFlyout();
            Assert.DoesNotContain(Phone.Flyout(), f => f.Title == "Funzionalità non disponibili");
            Phone.Ui(() => { Shell.Current.FlyoutIsPresented = false; });
            Open("Dettatura Vocale");
            LogIn("(Username di Fennera)", "op.verdi", "Operatore1!");
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is SpeechToTextPage));
            Assert.True(Toasted("Login Operatore Effettuato"));
            Phone.OpenFlyout();
            Assert.False(Phone.WaitUntil(() => Phone.Flyout().Any(f => f.Title == "Funzionalità non disponibili"), 1000));
            Phone.Dispose();
            Phone = PhoneApi.Launch("//saxutilities", User, data);
            Assert.True(Phone.WaitUntil(() => Phone.Flyout().Any(f => f.Title == "Funzionalità non disponibili")));
            Phone.GoFlyout(Phone.Flyout().ToList().FindIndex(f => f.Title == "Funzionalità non disponibili") + 1);
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is FenneraServicesDisabPage));
            Open("Video Consulto Operatore");
            Assert.True(Toasted("Funzionalità non disponibile"));
            Assert.Single(Phone.Elements().OfType<Label>(), l => l.Text == "Video Consulto Operatore");
        }

        [Fact]
        public void EmptyCataloguesShowTheirMessagesReloadAndHideTheirArea()
        {
            Launch("//imc");
            try
            {
                StandIn.Phone.NetworkOn = false;
                AppFenneraServices.Instance.LoadFenneraServices(true).Wait();
                Phone.Go("//homeop");
                Assert.True(Shows("Nessun servizio trovato."));
                StandIn.Phone.NetworkOn = true;
                Phone.Tap(At("(over 'Ricarica'"));
                Assert.True(Shows("Cartella Clinica"));
                AppFenneraServices.Instance.FenneraServices.Where(s => s.Area == "Servizi Territoriali").ToList().ForEach(s => s.IsActive = false);
                Phone.Go("//servter");
                Assert.True(Shows("Nessun servizio attivo trovato."));
                Phone.Dispose();
                Launch("//imc");
                Assert.True(Phone.WaitUntil(() => !Phone.Flyout().Any(f => f.Title == "Servizi Territoriali")));
                Assert.Contains(Phone.Flyout(), f => f.Title == "Area Operatore");
            }
            finally
            {
                StandIn.Phone.NetworkOn = true;
                AppFenneraServices.Instance.LoadFenneraServices(true).Wait();
            }
        }
    }
}
