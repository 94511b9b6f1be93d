/*
 * Code-behind for the contact page: it may swap the email section for the phone section based on a
 * preset option, binds a new ContactViewModel, clears typed fields on leaving, and sends the back
 * button to the home command.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        public ContactPage()
        {
            InitializeComponent();

            var configs = ((App)App.Current).PreSets.Options;
            // When this option is false, neither grid's visibility is changed here.
            if (configs.GetOption<bool>(Models.Options.Keyword.CONTACT_ENABLE_PHONE_DISABLE_EMAIL))
            {
                EmailGrid.IsVisible = false;
                PhoneGrid.IsVisible = true;
            }

            BindingContext = new ContactViewModel();
        }
        protected override void OnDisappearing()
        {
            if (BindingContext is ContactViewModel viewModel)
            {
                viewModel.Nome = string.Empty;
                viewModel.Oggetto = string.Empty;
                viewModel.Messaggio = string.Empty;
            }

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if ((BindingContext as ContactViewModel).GoToHomeCommand.CanExecute(null))
                (BindingContext as ContactViewModel)?.GoToHomeCommand.Execute(null);

            // Returning true marks the back press as handled, so default navigation never runs,
            // even when the command cannot execute.
            return true;
        }
    }
}
