using NormeDor.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        ChatViewModel viewModel;

        public ChatPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ChatViewModel();

            BtnMediaSelector.ButtonActionCommand = new Command(() =>
                    PopupMedia.PopupMediaSelectorIsVisible = !PopupMedia.PopupMediaSelectorIsVisible);

            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // La scelta di un contenuto avvia un'operazione: il selettore si chiude
            if (e.PropertyName == nameof(ChatViewModel.IsBusy) && viewModel.IsBusy)
                PopupMedia.PopupMediaSelectorIsVisible = false;
        }
    }
}
