/*
 * Hosts the ServTer screen: the constructor binds a new ServTerViewModel and watches Shell
 * navigation so that a pop from a route ending in "/servter" goes to "//home". Each appearance
 * runs the services load command with "false". The hardware back button first clears IsLogin and
 * runs GoToHomeCommand only when IsLogin is already false.
 */
using MagicGradients;
using NormeDor.Models;
using NormeDor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServTerPage : ContentPage
    {
        ServTerViewModel viewModel;
        public ServTerPage()
        {
            InitializeComponent();

            // The handler is attached to the app-wide Shell, so it sees navigation from every
            // page; the route check below narrows it to pops from this page.
            Shell.Current.Navigating += async (s, e) =>
            {
                if (e.Source == ShellNavigationSource.Pop && e.Current.Location.OriginalString.EndsWith("/servter"))
                {
                    await Shell.Current.GoToAsync("//home");
                }
            };
            BindingContext = viewModel = new ServTerViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, so coming back to the page loads the services again.
            if (viewModel.LoadFenneraServicesCommand.CanExecute("false"))
            {
                viewModel.LoadFenneraServicesCommand.Execute("false");
            }
        }

        protected override bool OnBackButtonPressed()
        {

            if (viewModel.IsLogin)
            {
                viewModel.IsLogin = false;
            }
            else
            {
                if (viewModel.GoToHomeCommand.CanExecute(null))
                {
                    viewModel.GoToHomeCommand.Execute(null);
                }
            }
            // Returning true consumes the press, so the platform does no back navigation of its
            // own; leaving goes only through GoToHomeCommand.
            return true;
        }
    }
}
