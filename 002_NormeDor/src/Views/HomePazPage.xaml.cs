/*
 * Builds its view model once in the constructor and reloads services each time the page appears.
 * Back presses are handled here: an open login popup closes first, otherwise the go-home command
 * runs.
 */
using System;
using System.Text.Json;
using NormeDor.ViewModels;
using NormeDor.Views.Components;
using Xamarin.Forms;

namespace NormeDor.Views
{
    public partial class HomePazPage : ContentPage
    {
        private HomePazViewModel viewModel;

        public HomePazPage()
        {
            InitializeComponent();

            // Add Handler to avoid Route Change if back to home from another Tab
            Shell.Current.Navigating += async (sender, e) =>
            {
                // e.Current is the location being left, so a pop away from any route ending in
                // /homepaz is followed by an absolute navigation to //home.
                if (e.Source == ShellNavigationSource.Pop && e.Current.Location.OriginalString.EndsWith("/homepaz"))
                    await Shell.Current.GoToAsync("//home");
            };

            BindingContext = viewModel = new HomePazViewModel(new SelectLoginPage(), "ChatPage", "VideoChatPage");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Fetch Data
            if (viewModel.LoadFenneraServicesCommand.CanExecute("false"))
            {
                viewModel.LoadFenneraServicesCommand.Execute("false");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Hide Login Popup if it is open
            if (viewModel.IsLogin)
            {
                viewModel.IsLogin = false;
                // Returning true consumes the press, so only the popup closes and the page stays.
                return true;
            }

            // Go to HomePage
            if (viewModel.GoToHomeCommand.CanExecute(null))
            {
                viewModel.GoToHomeCommand.Execute(null);
            }

            // True is returned even when the command cannot execute, so the platform's default
            // back navigation never runs from this page.
            return true;
        }
    }
}
