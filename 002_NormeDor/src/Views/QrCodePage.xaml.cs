/*
 * Loads the page's compiled XAML layout and gives it a QrCodeViewModel as its binding source.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrCodePage : ContentPage
    {
        public QrCodePage()
        {
            InitializeComponent();

            // Each page instance creates its own view model, so view-model state is not shared
            // between pages.
            BindingContext = new QrCodeViewModel();
        }
    }
}
