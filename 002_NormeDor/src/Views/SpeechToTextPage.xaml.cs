/*
 * Binds the page to a new speech-to-text view model and clears its info text once the editor goes
 * from empty to non-empty. While the page is shown, it listens to Shell navigation and cancels
 * back navigation when the view model is busy or its activity indicator is on.
 */
using NormeDor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeechToTextPage : ContentPage
    {
        private SpeechToTextViewModel viewModel;

        public SpeechToTextPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new SpeechToTextViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so the handler only runs while this page
            // is visible.
            Shell.Current.Navigating += OnShellNavigating;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Shell.Current.Navigating -= OnShellNavigating;
        }

        private void XEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires only on the first text after empty; for example, "" to "a" clears the info
            // text, but "a" to "ab" does not.
            if (String.IsNullOrEmpty(e.OldTextValue) && !String.IsNullOrEmpty(e.NewTextValue))
            {
                viewModel.SendInfoText = String.Empty;
            }
        }

        private void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
        {
            if (viewModel.IsBusy || viewModel.ActIndicatorState)
            {
                // Only pops are cancelled, so other navigation sources still proceed while busy.
                if (e.Source == ShellNavigationSource.Pop)
                {
                    e.Cancel();
                }
            }
        }
    }
}
