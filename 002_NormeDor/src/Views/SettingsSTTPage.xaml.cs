/*
 * Page that builds its own view model as binding context and, on each appearance, sets a switch
 * from that view model's DettVocInterpreter value.
 */
using NormeDor.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSTTPage : ContentPage
    {
        SettingsSTTViewModel viewModel;

        public SettingsSTTPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new SettingsSTTViewModel();            

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the switch is reset from the view model each time.
            SwitchDettVocInterpreter.IsToggled = viewModel.DettVocInterpreter;
        }
    }
}
