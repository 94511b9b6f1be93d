using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraPage : ContentPage
    {
        CameraViewModel viewModel;

        public CameraPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new CameraViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel.CameraMode == "photo")
            {
                viewModel.Title = "Acquisizione Foto";
                BtnPhoto.IsVisible = true;

                if (viewModel.CameraPicSendCommand.CanExecute(null))
                    viewModel.CameraPicSendCommand.Execute(null);
            }
            else if (viewModel.CameraMode == "video")
            {
                viewModel.Title = "Acquisizione Video";
                BtnVideo.IsVisible = true;

                if (viewModel.CameraVidSendCommand.CanExecute(null))
                    viewModel.CameraVidSendCommand.Execute(null);
            }
        }

        protected override void OnDisappearing()
        {
            if (viewModel.DisposeCommand.CanExecute(null))
                viewModel.DisposeCommand.Execute(null);

            base.OnDisappearing();
        }
    }
}
