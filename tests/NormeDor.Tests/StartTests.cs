using System.Linq;
using NormeDor.Views;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(ServerFixture server) : base(server) { }

        [Fact]
        public void NormalStartEndsAtTheExpiryRefusalAndClosesTheApp()
        {
            Launch();
            Assert.True(Phone.WaitUntil(() => Phone.Closed, 20000));
            Assert.Contains(User.Asked, a => a.Kind == "alert" && a.Prompt.Contains("Periodo di utilizzo dell'App terminato. L'App verrà arrestata."));
        }

        [Fact]
        public void StartRouteOpensItsPageWithLiveXamlBehindTheCheck()
        {
            Launch("//imc");
            var page = Assert.IsType<IMCPage>(Phone.CurrentPage);
            Assert.Equal("Calcolo IMC", page.Title);
            var height = Phone.Find<Entry>("txtAltezza");
            Assert.Equal(Color.FromHex("#263238"), height.TextColor);
            Phone.Type(height, "175");
            Assert.Equal(175, Phone.Find<Stepper>("stepAltezza").Value);
            Assert.DoesNotContain(User.Asked, a => a.Kind == "alert");
            Assert.False(Phone.Closed);
        }
    }
}
