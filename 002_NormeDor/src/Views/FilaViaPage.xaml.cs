/*
 * Code-behind for a Xamarin.Forms page that creates its view model and routes the list's
 * pull-to-refresh, item taps and first appearance to that view model's commands. Loading runs only
 * when the command allows it, and the busy flag and refresh spinner are then cleared even if
 * loading throws.
 */
using NormeDor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilaViaPage : ContentPage
    {
        FilaViaViewModel viewModel;
        public FilaViaPage()
        {
            InitializeComponent();

            // The view model receives the page and the image frame's context, which is null if
            // that context is not an ImageFrameViewModel.
            BindingContext = viewModel = new FilaViaViewModel(this,
              TicketImageFrame.BindingContext as ImageFrameViewModel);

        }

        void ListCode_Refreshing(object sender, EventArgs e)
        {
            if (viewModel != null && viewModel.LoadCodeCommand.CanExecute(null))
            {

                try
                {
                    viewModel.LoadCodeCommand.Execute(null);
                }
                finally
                {
                    // Reset in finally so the spinner stops even when Execute throws.
                    viewModel.IsBusy = false;
                    ListCode.IsRefreshing = false;
                }
            }
        }

        void ListCode_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            // CanExecute is checked with null, while Execute receives the tapped item.
            if (viewModel.TapCodaCommand.CanExecute(null))
            {
                viewModel.TapCodaCommand.Execute(e.Item);

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only while the list is empty, so coming back to the page keeps codes already
            // loaded.
            if (viewModel.Code.Count == 0)
            {
                if (viewModel != null && viewModel.LoadCodeCommand.CanExecute(null))
                {

                    try
                    {
                        viewModel.LoadCodeCommand.Execute(null);

                    }
                    finally
                    {
                        viewModel.IsBusy = false;
                        ListCode.IsRefreshing = false;

                    }
                }
            }


        }


    }
}
