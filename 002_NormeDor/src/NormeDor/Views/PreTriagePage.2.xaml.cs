using NormeDor.Services.Interface;
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreTriagePage : ContentPage
    {
        public PreTriagePage()
        {
            InitializeComponent();
        }
    }
}
