using System;
using System.Linq;
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.ViewModels;
using NormeDor.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class PreTriageTests : AppTest
    {
        public PreTriageTests(ServerFixture server) : base(server)
        {
            Answer = (k, p, c) => k == "alert" ? c.FirstOrDefault(x => x == "Esci" || x == "Sì" || x == "Prosegui") : null;
        }

        // The element of the shown page whose line (as the phone prints it) contains the text; last=true takes the last such line.
        Element E(string text, bool last = false) => Phone.Ui(() =>
        {
            var els = Screen.Collect(Phone.CurrentPage);
            var i = last ? els.FindLastIndex(x => x.Text.Contains(text)) : els.FindIndex(x => x.Text.Contains(text));
            Assert.True(i >= 0, "no '" + text + "' in\n" + Screen.Text(Phone.CurrentPage));
            return els[i].Element;
        });
        void Tap(string text, bool last = false) => Phone.Tap(E(text, last));
        bool On<T>() where T : Page => Phone.WaitUntil(() => Phone.CurrentPage is T);
        T Beside<T>(string label) => Phone.Elements().OfType<Label>().First(l => l.Text == label).Parent.LogicalChildren.OfType<T>().FirstOrDefault();

        void OpenSelectLogin()
        {
            if (Phone == null) Launch("//homepaz");
            Tap("(over 'Pre Triage COVID19')");
            Assert.True(On<SelectLoginPage>());
        }

        // Answers the questions shown one by one (mutual answers through their tap area), "Termina" after the last.
        void Reply(params string[] answers)
        {
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("4 items")));
            for (var i = 0; i < answers.Length; i++)
            {
                foreach (var a in answers[i].Split('+')) Phone.Tap((Element)Beside<BoxView>(a) ?? Beside<CheckBox>(a));
                Tap(i == answers.Length - 1 ? "'Termina'" : "'Avanti'");
            }
        }

        void Code(string code)
        {
            Phone.Type(Phone.Elements().OfType<Entry>().Single(), code);
            Tap("[Button] 'Accedi'", last: true);
        }

        [Fact]
        public void LoginAnswersAllToTheQRCodeSavedAndShownAgainAtTheTotem()
        {
            OpenSelectLogin();
            Tap("[Button] 'Accedi'");
            Phone.Type(E("(Codice Fiscale)"), "RSSMRA80A01H501U");
            Phone.Type(E("(Password)"), "Paziente1!");
            Tap("[Button] 'Accedi'", last: true);
            Assert.True(On<PreTriagePage>() && Toasted("Login Paziente Effettuato"));
            Assert.Contains(User.Asked, a => a.Prompt.Contains("GDPR"));
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("4 items")));
            Phone.Tap(E("'Hai avuto febbre").Parent.LogicalChildren.OfType<BoxView>().First());
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Any(s => s.Kind == "speak" && s.Text.Contains("Hai avuto febbre"))));
            Phone.Tap(Beside<BoxView>("Sì"));
            Phone.Tap(Beside<BoxView>("No"));
            Assert.False(Beside<CheckBox>("Sì").IsChecked);
            Assert.True(Beside<CheckBox>("No").IsChecked);
            Tap("'Avanti'");
            Reply("No", "No", "Sì+Due");
            Assert.True(On<QRCodeTotemPage>() && Toasted("Pre Triage Covid19 completato"));
            Tap("(over 'Salva')");
            Assert.True(On<HomePazPage>() && Toasted("QRCode salvato"));
            Tap("(over 'Pre Triage COVID19')");
            Assert.True(On<QRCodeTotemPage>());
            Tap("(over 'Elimina')");
            Assert.True(Toasted("QRCode eliminato") && On<HomePazPage>());
            Assert.Contains(User.Asked, a => a.Prompt.Contains("Si è veramente sicuri di voler cancellare il QRCode?"));
        }

        [Fact]
        public void AQRCodeSavedAnotherDayIsAnnouncedAndRemoved()
        {
            Launch("//homepaz");
            var store = new StoreQRCode();
            store.AddItemAsync(new QRCode("PT|vecchio") { CreationDateTime = DateTime.Today.AddDays(-1) }).Wait();
            OpenSelectLogin();
            Assert.True(Phone.WaitUntil(() => User.Asked.Any(a => a.Prompt.Contains("Non è stato trovato nessun Pre Triage COVID19 compilato nella giornata odierna"))));
            var left = new QRCode();
            store.GetItemAsync(left).Wait();
            Assert.False(left.IsValid());
        }

        [Fact]
        public void RegistrationChecksItsFieldsComputesTheCodiceFiscaleAndReachesTheQuestions()
        {
            OpenSelectLogin();
            Phone.Network(false);
            Tap("[Button] 'Registrati'");
            Assert.True(On<RegisterPazPage>());
            Tap("[Button] 'Seleziona'");
            Assert.True(Toasted("Errore: Connessione ad Internet assente"));
            Tap("[Button] 'Chiudi'");
            Phone.Network(true);
            Tap("[Button] 'Registrami'");
            Assert.True(Toasted("Inserisci il tuo nome"));
            Phone.Type(Phone.Find<Entry>("Name"), "Mario");
            Phone.Type(Phone.Find<Entry>("Surname"), "Rossi");
            Phone.Set(Phone.Find<DatePicker>("Birthdate"), "01/01/1980");
            Tap("[Button] 'Calcola'");
            Assert.True(Toasted("Errore: Inserisci il tuo sesso"));
            Phone.Tap(Phone.Find<RadioButton>("SexM"));
            Tap("[Button] 'Seleziona'");
            Phone.Type(E("(Cerca...)"), "roma");
            Tap("'ROMA di ROMA in provincia di ROMA'");
            Tap("[Button] 'Conferma'");
            Tap("[Button] 'Calcola'");
            Assert.True(Toasted("Codice Fiscale correttamente calcolato"));
            Assert.Contains("'RSSMRA80A01H501U' (Codice Fiscale)", Phone.Text());
            Tap("[Button] 'Registrami'");
            Assert.True(On<PreTriagePage>());
            Reply("No", "No", "No", "No");
            Assert.True(On<QRCodeTotemPage>());
        }

        [Fact]
        public void BookingCodeNotNumericUnknownThenValidAndARefusedAnswerShowsItsReason()
        {
            OpenSelectLogin();
            Tap("[Button] 'Inserisci'");
            Code("abc");
            Assert.True(Toasted("Codice Prenotazione non valido: deve essere un codice numerico."));
            Code("999999");
            Assert.True(Toasted("Codice Prenotazione: Non trovato."));
            Code("123456");
            Assert.True(On<PreTriagePage>() && Toasted("Codice di Prenotazione Valido"));
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("4 items")));
            ((PreTriageViewModel)Phone.CurrentPage.BindingContext).SaveCommand.Execute(null);
            Assert.True(Toasted("Rispondere a tutte le domande prima di terminare"));
            Reply("Sì", "No", "No", "No");
            Assert.True(Toasted("In base alle risposte fornite non è possibile accedere alla struttura."));
            Assert.IsType<PreTriagePage>(Phone.CurrentPage);
        }
    }
}
