/*
 * Page that hands its view model a route name and a factory for QRCodeTotemPage, runs the
 * pre-triage check whenever it appears, and uses the back button to leave login or IsCodPrenot
 * mode before leaving the page.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLoginPage : ContentPage
    {
        SelectLoginViewModel viewModel;

        public SelectLoginPage()
        {
            InitializeComponent();

            
            // The view model is also kept in a field so the overrides below can reach its command
            // and flags.
            BindingContext = viewModel = new SelectLoginViewModel(nameof(RegisterPazPage),
                (string qrCodeValue, bool isSaved) => new QRCodeTotemPage(qrCodeValue, isSaved));
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if ( viewModel.CheckValidityExistentPreTriageCOVID19Command.CanExecute(null))
            {
                viewModel.CheckValidityExistentPreTriageCOVID19Command.Execute(null);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            if(viewModel.IsLogin)
            {
                viewModel.IsLogin = false;
                // Returning true consumes the press, so the page stays open; IsLogin is cleared
                // before IsCodPrenot.
                return true;
            }
            else if (viewModel.IsCodPrenot)
            {
                viewModel.IsCodPrenot = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
