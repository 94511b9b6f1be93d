/*
 * Shows a QR code page: it writes an Italian hint naming the button that leaves the screen and the
 * home button that brings the code back, then binds a view model built from the code value and
 * saved flag.
 */
using static NormeDor.Models.Options;
using NormeDor.ViewModels;
using Xamarin.Forms;

namespace NormeDor.Views
{
    public partial class QRCodeTotemPage : ContentPage
    {
        public QRCodeTotemPage(string qrCodeValue, bool isSaved)
        {
            InitializeComponent();

            var preTriageCovid19Text = ((App)App.Current)
                .PreSets.Options.GetOption<string>(Keyword.HOME_BUTTON_PRE_TRIAGE_COVID19_TEXT);
            // A missing, empty or whitespace-only configured label falls back to the fixed
            // default.
            if(string.IsNullOrWhiteSpace(preTriageCovid19Text))
            {
                preTriageCovid19Text = "PRE TRIAGE COVID19";
            }
            // The exit button is named "Esci" when the code is already saved, otherwise "Salva".
            LblInfoSave.Text = "Premendo il pulsante \"" + (isSaved ? "Esci" : "Salva") + 
                               "\" sarà possibile uscire da questa schermata." + 
                               System.Environment.NewLine + "Per recuperare il QR Code premere nuovamente il pulsante \"" + 
                               preTriageCovid19Text + 
                               "\" presente nell'Area Operatore o nella pagina iniziale dell'App.";

            BindingContext = new QRCodeTotemViewModel(qrCodeValue, isSaved);
        }
    }
}
