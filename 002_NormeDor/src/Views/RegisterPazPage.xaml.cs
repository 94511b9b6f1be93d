/*
 * Code-behind for a patient registration page that sets up its view model and turns the checked
 * radio button's label into a one-letter sex code on the new patient.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.ViewModels;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPazPage : ContentPage
    {
        RegisterPazViewModel viewModel;

        public RegisterPazPage()
        {
            InitializeComponent();

            // The field keeps this instance so the radio handler can reach NewPatient.
            BindingContext = viewModel = new RegisterPazViewModel("PreTriagePage");
        }

        void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                // Only the checked state writes a code, and any other label leaves Sex unchanged.
                if (rb.ContentAsString() == "Maschio" && e.Value) viewModel.NewPatient.Sex = 'M';
                if (rb.ContentAsString() == "Femmina" && e.Value) viewModel.NewPatient.Sex = 'F';
            }
        }
    }
}
