using System.Globalization;
using System.Linq;
using NormeDor.ViewModels;
using NormeDor.Views;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class FilaViaTests : AppTest
    {
        public FilaViaTests(ServerFixture server) : base(server) { }

        string position = "45,12";

        FilaViaPage Open(string route)
        {
            if (Phone == null)
            {
                Answer = (kind, prompt, choices) => kind == "position" ? position : choices?.FirstOrDefault();
                Launch(route);
            }
            else Phone.Go(route);
            var page = Assert.IsType<FilaViaPage>(Phone.CurrentPage);
            Assert.True(Phone.WaitUntil(() => ((FilaViaViewModel)page.BindingContext).Code.Count == 3));
            return page;
        }

        void TapQueue(string name) => Phone.Tap(Phone.Elements().OfType<Label>().First(l => l.Text == name));

        ImageFrame TicketFrame => Phone.Find<ImageFrame>("TicketImageFrame");
        ImageFrameViewModel Frame => (ImageFrameViewModel)TicketFrame.BindingContext;

        [Fact]
        public void TakesATicketThenShowsAndDeletesTheStoredOne()
        {
            var page = Open("//imc/filavia");
            Assert.Equal("Fila Via", page.Title);
            TapQueue("Accettazione Ambulatori");
            Assert.True(Toasted("Ticket salvato: Accettazione Ambulatori"));
            Assert.True(Frame.Visible);
            Assert.IsType<StreamImageSource>(Frame.FrameImage.Source);
            Assert.False(Frame.IsVisibleFrameDelete);
            Phone.Tap((Element)TicketFrame.FindByName("FrameExit"));
            Assert.IsType<IMCPage>(Phone.CurrentPage);

            page = Open("filavia");
            Assert.Contains("ic_ticket", Phone.Text());
            TapQueue("Accettazione Ambulatori");
            Assert.True(Frame.Visible && Frame.IsVisibleFrameDelete);
            Phone.Tap((Element)TicketFrame.FindByName("FrameDelete"));
            Assert.Contains(User.Asked, a => a.Kind == "alert" && a.Prompt.Contains("Eliminazione Ticket"));
            Assert.True(Phone.WaitUntil(() => Shell.Current.CurrentPage is IMCPage));
            Open("filavia");
            Assert.DoesNotContain("ic_ticket", Phone.Text());
            Assert.Equal(1, User.Asked.Count(a => a.Kind == "position"));
        }

        [Fact]
        public void RefusesWithoutPositionMockNearTheFacilityOrClosedQueueAndLeavesWhenTheListFails()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
            try
            {
                Open("//imc/filavia");
                foreach (var (pos, queue, message) in new[] {
                    (null, "Prelievi", "Impossibile localizzare il dispositivo."),
                    ("mock 45,12", "Prelievi", "Rilevata località fittizia."),
                    ("44.0595,12.5684", "Accettazione Ambulatori", "entro un raggio di 120 metri dalla struttura"),
                    ("45,12", "Ritiro Referti", "La coda \"Ritiro Referti\" è chiusa") })
                {
                    position = pos;
                    TapQueue(queue);
                    Assert.True(Toasted(message), message);
                }
                Assert.DoesNotContain(Phone.Shown, s => s.Text.Contains("Ticket salvato"));

                Phone.Network(false);
                var list = Phone.Find<ListView>("ListCode");
                Phone.Ui(() => list.SendRefreshing());
                Assert.True(Toasted("Connessione ad Internet assente"));
                Assert.True(Phone.WaitUntil(() => Shell.Current.CurrentPage is IMCPage));
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = culture; Phone?.Network(true); }
        }
    }
}
