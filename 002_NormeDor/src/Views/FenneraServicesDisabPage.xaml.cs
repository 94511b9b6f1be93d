/*
 * Page that creates its own view model as binding context, asks it to load services whenever the
 * page appears, and routes the back button to either clearing the login state or the home command.
 */
using NormeDor.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FenneraServicesDisabPage : ContentPage
    {

        FenneraServicesDisabViewModel viewModel;

        public FenneraServicesDisabPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new FenneraServicesDisabViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the list reloads after returning from other pages.
            if (viewModel.LoadFenneraServicesCommand.CanExecute("false")) viewModel.LoadFenneraServicesCommand.Execute("false");
        }

        protected override bool OnBackButtonPressed()
        {
            // While IsLogin is set, a back press only clears it and stays on the page.
            if (viewModel.IsLogin)
            {
                viewModel.IsLogin = false;
                return true;
            }
            if (viewModel.GoToHomeCommand.CanExecute(null)) viewModel.GoToHomeCommand.Execute(null);
            // Returning true blocks default back navigation, so leaving depends entirely on
            // GoToHomeCommand.
            return true;
        }

    }
}
