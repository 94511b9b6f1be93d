/*
 * Ties a video chat session to the page's visibility: each time the page appears it starts a
 * session through its own view model, and when it disappears it ends that session.
 */
using MagicGradients;
using NormeDor.Services;
using NormeDor.ViewModels;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoChatPage : ContentPage
    {
        VideoChatViewModel viewModel;

        public VideoChatPage()
        {
            InitializeComponent();
            // The view model is kept in a field so the lifecycle methods can reach its commands
            // directly.
            BindingContext = viewModel = new VideoChatViewModel();

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Execution is guarded, so nothing starts while the command reports it cannot run.
            if (viewModel.StartSessionCommand.CanExecute(null))
                viewModel.StartSessionCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            if (viewModel.EndSessionCommand.CanExecute(false))
                viewModel.EndSessionCommand.Execute(false);

            base.OnDisappearing();
        }
    }
}
