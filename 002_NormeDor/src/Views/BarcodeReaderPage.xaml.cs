/*
 * Sets up a barcode scanner view, shortens its frame delays and passes it to a view model that
 * also serves as the page's binding context. Scanning turns on when the page appears and off when
 * it leaves.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeReaderPage : ContentPage
    {
        readonly BarcodeReaderViewModel viewModel;

        public BarcodeReaderPage()
        {
            InitializeComponent();

            ScannerView.Options.DelayBetweenAnalyzingFrames = 5;
            ScannerView.Options.DelayBetweenContinuousScans = 5;

            BindingContext = viewModel = new BarcodeReaderViewModel(ScannerView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            // Scanning stops before the base handler runs, so frames are not analyzed while the
            // page is leaving.
            viewModel.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
