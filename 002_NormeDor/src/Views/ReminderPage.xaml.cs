/*
 * Builds a ReminderViewModel as the page's binding context and limits the reminder date picker to
 * dates from today up to 2099. It reloads the view model's items each time the page appears, and
 * sends the back button to the view model's home command.
 */
using NormeDor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderPage : ContentPage
    {
        ReminderViewModel viewModel;

        public ReminderPage()
        {
            InitializeComponent();
            ReminderDatePicker.MinimumDate = DateTime.Today;
            ReminderDatePicker.MaximumDate = DateTime.Parse("01/01/2099");
            BindingContext = viewModel = new ReminderViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.LoadItemsCommand.CanExecute(null))
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (viewModel.GoToHomeCommand.CanExecute(null))
            {
                viewModel.GoToHomeCommand.Execute(null);
            }
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself.
            return true;
        }
    }
}
