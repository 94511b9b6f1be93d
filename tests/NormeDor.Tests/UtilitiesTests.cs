using System;
using System.IO;
using System.Linq;
using System.Threading;
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.ViewModels;
using NormeDor.Views;
using NormeDor.Views.Components;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace NormeDor.Tests
{
    // Utilità Piattaforma Fennera (issue 9): dictation and its settings, audio, file, photo/video, barcode sent to the platform.
    public class UtilitiesTests : AppTest
    {
        const string Op = "?saxuserusername=op.verdi&saxuserpassword=Operatore1!";
        public UtilitiesTests(ServerFixture server) : base(server) { }

        void TapAction(string text) => Phone.Tap(Phone.Elements().OfType<Button>().First(b => b.Parent is ButtonAction a && a.ButtonActionText.StartsWith(text)));
        void TapMenu(string text) => Phone.Tap(Phone.Elements().OfType<MenuItem>().Last(m => m.Text == text));
        string EditorText => Phone.Elements().OfType<Editor>().First().Text;
        bool Shows(string text) { for (var i = 0; i < 100; i++, Thread.Sleep(100)) if (Phone.Text().Contains(text)) return true; return false; }
        byte[] Uploaded(string option, byte[] content) => Directory.GetFiles(Path.Combine(Server.Storage, "uploads", option, "op.verdi")).Select(File.ReadAllBytes).FirstOrDefault(b => b.SequenceEqual(content));
        static string TempFile(string name, byte[] content) { var p = Path.Combine(ServerFixture.TempFolder("normedor-media-"), name); File.WriteAllBytes(p, content); return p; }
        static byte[] Bytes(int n) { var b = new byte[n]; new Random().NextBytes(b); return b; }

        [Fact]
        public void DictationAfterOperatorLoginIsSentAndAnEmptyTextIsRefused()
        {
            Answer = (kind, prompt, choices) => kind == "speech" ? "pressione arteriosa nella norma" : choices?.FirstOrDefault();
            Launch("//saxutilities");
            var utilities = (SaxUtilitiesViewModel)Phone.CurrentPage.BindingContext;
            Phone.Ui(() => { utilities.Username = "op.verdi"; utilities.Password = "Operatore1!"; utilities.LoginCommand.Execute("speechtotext"); });
            Assert.True(Toasted("Login Operatore Effettuato"));
            Assert.IsType<SpeechToTextPage>(Phone.CurrentPage);

            TapAction("Invia");
            Assert.True(Toasted("Nessun testo da inviare alla piattaforma Fennera"));
            TapAction("Detta");
            Assert.Equal("pressione arteriosa nella norma", EditorText);
            TapAction("Invia");
            Assert.True(Shows("Testo inviato alle"));
            Assert.True(Toasted("Invio riuscito"));
            Assert.Equal("", EditorText);
            Assert.Contains(Directory.GetFiles(Path.Combine(Server.Storage, "vocaltext", "op.verdi")), f => File.ReadAllText(f) == "pressione arteriosa nella norma");
        }

        [Fact]
        public void InterpreterSettingsAreCheckedSavedForTheNextStartAndApplied()
        {
            Answer = (kind, prompt, choices) => kind == "speech" ? "ciao virgola a domani" : choices?.FirstOrDefault();
            Launch("speechtotext" + Op);
            TapMenu("Impostazioni");
            Assert.IsType<SettingsSTTPage>(Phone.CurrentPage);
            Phone.Set(Phone.Find<Switch>("SwitchDettVocInterpreter"), "on");
            TapMenu("Aggiungi simbolo-dicitura");
            Assert.True(Toasted("Compilare tutti i campi prima di aggiungerne di nuovi"));
            Entry Field(int i) => Phone.Elements().OfType<Entry>().ElementAt(i);
            Phone.Type(Field(0), ","); Phone.Type(Field(1), "virgola");
            TapMenu("Aggiungi simbolo-dicitura");
            Phone.Type(Field(2), ","); Phone.Type(Field(3), "punto");
            TapAction("Salva");
            Assert.True(Toasted("È possibile salvare solamente una sola dicitura per ogni simbolo"));
            TapMenu("Elimina");
            TapAction("Salva");
            Assert.True(Toasted("Impostazioni salvate."));
            Assert.IsType<SpeechToTextPage>(Phone.CurrentPage);

            var stored = new Settings();
            new StoreSettings().GetItemAsync(stored).Wait();
            Assert.True(stored.DettVocInterpreter);
            Assert.Equal("virgola", Assert.Single(stored.VoiceCommands, kv => kv.Key == ",").Value);
            TapAction("Detta");
            Assert.Equal("ciao, a domani", EditorText);
        }

        [Fact]
        public void AudioNeedsTheMicrophoneAndAFailedUploadIsRetried()
        {
            var audio = Bytes(3000);
            var path = TempFile("registrazione.m4a", audio);
            var permission = "no";
            Answer = (kind, prompt, choices) => kind == "permission" ? permission : kind == "microphone" ? path : null;
            Launch("recaudio" + Op);
            TapAction("Avvia");
            Assert.True(Toasted("È necessario concedere l'autorizzazione d'accesso al micronfono"));

            permission = "yes";
            TapAction("Avvia");
            Assert.True(Phone.WaitUntil(() => !((BaseViewModel)Phone.CurrentPage.BindingContext).IsBusy));
            Phone.Network(false);
            TapAction("Ferma");
            Assert.True(Shows("Invio fallito"));
            Assert.True(Toasted("Connessione ad Internet assente"));
            Assert.Contains(Phone.Shown, s => s.Kind == "media" && s.Text.Contains("Anteprima Audio"));
            Phone.Network(true);
            TapAction("Ritenta");
            Assert.True(Shows("Audio inviato alle"));
            Assert.NotNull(Uploaded("ck_NormeDor_SendAudio", audio));
        }

        [Fact]
        public void PickedFileOfTwoWholePartsArrivesComplete()
        {
            var content = Bytes(2 * 1048576);
            var path = TempFile("referto-" + Guid.NewGuid().ToString("N") + ".bin", content);
            Answer = (kind, prompt, choices) => kind == "pickfile" ? path : null;
            Launch("uploadfile" + Op);
            Assert.True(Shows("File inviato alle"));
            Assert.Contains("2.00 MB", Phone.Text());
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Server.Storage, "uploads", "ck_NormeDor_SendFile", "op.verdi", Path.GetFileName(path))));
        }

        [Fact]
        public void PhotoAndVideoGoToTheirUploads()
        {
            byte[] photo = Bytes(1500), video = Bytes(4000);
            string photoPath = TempFile("foto.jpg", photo), videoPath = TempFile("video.mp4", video);
            Answer = (kind, prompt, choices) => kind == "camera-photo" ? photoPath : kind == "camera-video" ? videoPath : choices?.FirstOrDefault();
            Launch("camera" + Op + "&cameramode=photo");
            Assert.True(Shows("Foto inviata alle"));
            Assert.Equal("Acquisizione Foto", Phone.CurrentPage.Title);
            Assert.NotNull(Uploaded("ck_NormeDor_SendPhoto", photo));
            Phone.Go("camera" + Op + "&cameramode=video");
            Assert.True(Shows("Video inviato alle"));
            Assert.NotNull(Uploaded("ck_NormeDor_SendVideo", video));
        }

        [Fact]
        public void ScannedBarcodeIsSentThenRereadWithTheFlash()
        {
            var code = "PZ-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var png = TempFile("codice.png", new ZXingBarcodeImageView { BarcodeValue = code }.ToPng());
            var scans = 0;
            Answer = (kind, prompt, choices) => kind == "camera-photo" && scans++ == 0 ? png : null;
            Launch("BarcodeReaderPage" + Op);
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is BarcodeReaderResultPage));
            Assert.Contains(code, Phone.Text());
            TapAction("Invia");
            Assert.True(Toasted("Invio riuscito"));
            Assert.NotNull(Uploaded("ck_NormeDor_SendBarcode", System.Text.Encoding.UTF8.GetBytes(code)));

            TapAction("Rileggi");
            Assert.IsType<BarcodeReaderPage>(Phone.CurrentPage);
            TapMenu("Flash");
        }
    }
}
