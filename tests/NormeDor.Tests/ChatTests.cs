using System;
using System.IO;
using System.Linq;
using NormeDor.Models;
using NormeDor.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class ChatTests : AppTest
    {
        readonly string photo, doc;

        public ChatTests(ServerFixture server) : base(server)
        {
            var dir = ServerFixture.TempFolder("normedor-chat-");
            File.WriteAllBytes(photo = Path.Combine(dir, "foto" + Guid.NewGuid().ToString("N") + ".jpg"), new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            File.WriteAllText(doc = Path.Combine(dir, "referto" + Guid.NewGuid().ToString("N") + ".txt"), "referto");
            Answer = (kind, prompt, choices) => kind == "camera-photo" ? photo : kind == "pickfile" ? doc : choices?.FirstOrDefault();
        }

        // The element on the line of the page's text that contains the text (k lines further).
        Element At(string text, int k = 0) => Phone.Ui(() =>
        {
            var els = Screen.Collect(Phone.CurrentPage);
            return els[els.FindIndex(x => x.Text.Contains(text)) + k].Element;
        });

        void OpenChat(string route, string service, string userHint, string user, string pwd)
        {
            Launch(route);
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains(service)));
            Phone.Tap(At("(over '" + service));
            Phone.Type(At(userHint), user);
            Phone.Type(At("(Password)"), pwd);
            Phone.Tap(At("'Accedi'"));
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is ChatPage));
        }

        void Send(string media) { Phone.Tap(At("(over 'Invia Allegato")); Phone.Tap(At("'" + media + "'", 1)); }

        bool Uploaded(string option, string file) => Phone.WaitUntil(() =>
            Directory.Exists(Path.Combine(Server.Storage, "uploads", option)) &&
            Directory.GetFiles(Path.Combine(Server.Storage, "uploads", option), Path.GetFileNameWithoutExtension(file) + "*", SearchOption.AllDirectories).Any(f => !f.EndsWith(".part")));

        [Fact]
        public void OperatorOpensTheChatFromTheCatalogueAndSendsAPhotoAndAFile()
        {
            OpenChat("//homeop", "Chat Operatore", "Username di Fennera", "op.verdi", "Operatore1!");
            Send("Foto");
            Assert.True(Uploaded("obj_NormeDor_ChatOp", photo));
            Assert.True(Toasted("Invio riuscito"));
            Send("File");
            Assert.True(Uploaded("obj_NormeDor_ChatOp", doc));
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("Ultimo contenuto inviato alle ")));
            Send("Documento");
            Assert.True(Toasted("Funzionalità non disponibile"));
            Phone.Tap(At("(over 'Apri Conversazione"));
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is WebPage));
            Assert.Null(Xamarin.Essentials.SecureStorage.GetAsync("User_SaxUserPaz").Result);
        }

        [Fact]
        public void PatientChatResendsAFailedFileAndOpensTheConversation()
        {
            OpenChat("//homepaz", "Chat con il Medico", "Codice Fiscale", "RSSMRA80A01H501U", "Paziente1!");
            Phone.Network(false);
            Send("File");
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("Invio fallito")));
            Phone.Network(true);
            Phone.Tap(At("(over 'Ritenta"));
            Assert.True(Uploaded("obj_NormeDor_ChatPaz", doc));
            Assert.True(Toasted("Invio riuscito"));
            Phone.Tap(At("(over 'Apri Conversazione"));
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is WebPage && Phone.Text().Contains("idc=3107")));
        }

        [Fact]
        public void VideoConsultationJoinsTheRoomTogglesMuteAndEnds()
        {
            Launch("//servter");
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("Televisita")));
            Phone.Tap(At("(over 'Televisita"));
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("Avvia")));
            Phone.Tap(At("(over 'Avvia"));
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Any(s => s.Kind == "video" && s.Text.Contains("room joined fennera-televisita"))));
            Phone.Tap(At("Image ic_mic"));
            Assert.Contains("Image ic_mic_off", Phone.Text());
            Assert.Contains(Phone.Shown, s => s.Text.StartsWith("audio muted"));
            Phone.Tap(At("ic_call_end"));
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Any(s => s.Text.StartsWith("room left fennera-televisita")) && Phone.Text().Contains("Avvia")));
        }

        [Fact]
        public void VideoConsultationRefusedCameraGoesBack()
        {
            Answer = (kind, prompt, choices) => kind == "permission" ? "no" : choices?.FirstOrDefault();
            Launch("//servter");
            Phone.Go("VideoChatPage?room=r1");
            Assert.True(Toasted("Per utilizzare la funzionalità è necessario consentire l'accesso alla fotocamera"));
            Assert.True(Phone.WaitUntil(() => Phone.CurrentPage is ServTerPage));
        }

        [Fact]
        public void VideoConsultationWithoutAgoraConfigIsNotAvailable()
        {
            Launch("//servter");
            Phone.Ui(() => ((App)Application.Current).PreSets.Options.SetOption(Options.Keyword.AGORA_CONFIG, null));
            Phone.Go("VideoChatPage?room=r2");
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("Avvia")));
            Phone.Tap(At("(over 'Avvia"));
            Assert.True(Toasted("Funzionalità non disponibile"));
            Assert.DoesNotContain(Phone.Shown, s => s.Kind == "video");
        }
    }
}
