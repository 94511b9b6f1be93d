using System.IO;
using System.Linq;
using FenneraServer;
using NormeDor.ViewModels;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class ListMedsSettingsTests : AppTest
    {
        public ListMedsSettingsTests(ServerFixture server) : base(server) { }

        T El<T>(string text) where T : Element => Phone.Ui(() => Screen.Collect(Phone.CurrentPage).First(x => x.Element is T && x.Text.Contains(text)).Element as T);
        int Shown() => Phone.Elements().Count;

        [Fact]
        public void ListMedsOpensEachSpecialtyAndSearchesMedicines()
        {
            Launch("//listmeds");
            var headers = Phone.Ui(() => Screen.Collect(Phone.CurrentPage).Where(x => x.Text.StartsWith("[Tap] ContentView")).Select(x => x.Element).ToList());
            Assert.Equal(14, headers.Count);
            foreach (var header in headers)
            {
                var before = Shown();
                Phone.Tap(header);
                Assert.True(Shown() > before);
                Phone.Tap(header);
                Assert.Equal(before, Shown());
            }

            var list = El<ListView>("[List]");
            Assert.True(Phone.WaitUntil(() => list.Items.Count == 20));
            var search = El<Entry>("Nome del medicinale");
            Phone.Type(search, "prazolo");
            Phone.Tap(El<Button>("Cerca"));
            Assert.True(Phone.WaitUntil(() => list.Items.Count == 2));
            Assert.Contains("'Pantoprazolo'", Phone.Text());
            Phone.Type(search, "");
            Assert.True(Phone.WaitUntil(() => list.Items.Count == 20));
            Phone.Tap(El<Button>("Cerca"));
            Assert.Contains(User.Asked, a => a.Kind == "alert" && a.Prompt.Contains("Campo nominativo vuoto"));
        }

        [Fact]
        public async System.Threading.Tasks.Task SettingsSavedAddressIsUsedNowAndAfterRestart()
        {
            var dataFile = Path.Combine(Server.Storage, "data5081.json");
            File.WriteAllText(dataFile, File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(FenneraServerHost).Assembly.Location), "data.json")).Replace("\"Cartella Clinica\"", "\"Cartella Clinica 5081\""));
            await using var other = await FenneraServerHost.StartAsync("http://127.0.0.1:5081", dataFile, Server.Storage);
            var data = ServerFixture.TempFolder("normedor-phone-");
            Phone = PhoneApi.Launch("//settings", User, data);
            var address = Phone.Find<Entry>("EntrySrvIPAddress");
            Phone.Type(address, "");
            Phone.Tap(El<Button>("(over 'Salva')"));
            Assert.True(Toasted("Compilare tutti i campi"));
            Phone.Type(address, "http://127.0.0.1:5081");
            Phone.Tap(El<Button>("(over 'Salva')"));
            Assert.True(Toasted("Impostazioni salvate."));

            Phone.Dispose();
            Phone = PhoneApi.Launch("//settings", User, data);
            Assert.Equal("http://127.0.0.1:5081", Phone.Find<Entry>("EntrySrvIPAddress").Text);
            Phone.Go("//homeop");
            Phone.Ui(() => ((HomeOPViewModel)Phone.CurrentPage.BindingContext).LoadFenneraServicesCommand.Execute("true"));
            Assert.True(Phone.WaitUntil(() => Phone.Text().Contains("'Cartella Clinica 5081'")));
            Phone.Go("//settings");
            Phone.Tap(El<Button>("Server predefinito"));
            Assert.Equal("http://127.0.0.1:5080", Phone.App.Resources["url_webapi"]);
        }
    }
}
