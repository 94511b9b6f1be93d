/*
 * Code-behind whose constructor builds the page's XAML-declared layout, which is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMedsPage : ContentPage
    {
        public ListMedsPage()
        {
            InitializeComponent();
        }
    }
}
