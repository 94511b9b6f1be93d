/*
 * Runs a login page whose logic sits in a view model used as binding context. Each time the page
 * appears it tries an automatic login if the command allows it, and while visible it cancels Shell
 * back navigation during busy work.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NormeDor.ViewModels;
using Xamarin.Essentials;
using NormeDor.Models;

namespace NormeDor.Views
{
    [Obsolete("Questa classe è deprecata in seguito all'utilizzo di PopupLogin")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginOPPage : ContentPage
    {

        LoginOPViewModel viewModel;

        public LoginOPPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new LoginOPViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removed again in OnDisappearing, so repeated appearances don't stack duplicate
            // handlers on the shared Shell.
            Shell.Current.Navigating += OnShellNavigating;

            if (viewModel.AutoLoginCommand.CanExecute(null)) { viewModel.AutoLoginCommand.Execute(null); }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Shell.Current.Navigating -= OnShellNavigating;
        }

        private void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
        {
            // Only pops are blocked; other navigation goes ahead even while busy.
            if (viewModel.IsBusy && e.Source == ShellNavigationSource.Pop)
            {
                e.Cancel();
            }
        }
    }
}
