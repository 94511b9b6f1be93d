/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeReaderResultPage : ContentPage
    {
        public BarcodeReaderResultPage()
        {
            // Builds the XAML-defined controls, which stay null until this runs.
            InitializeComponent();
        }
    }
}
