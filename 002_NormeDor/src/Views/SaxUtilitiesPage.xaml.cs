/*
 * Hosts the utilities page on a SaxUtilitiesViewModel, sends the app to the home route when the
 * shell switches away from it, and replaces the back button with view-model actions.
 */
using NormeDor.ViewModels;
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaxUtilitiesPage : ContentPage
    {
        public SaxUtilitiesPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named button.
            ContainerButtons.Children.Remove(BtnAcqDoc);
            Shell.Current.Navigating += async (s, e) =>
            {
                // Current is the location being left, so only tab changes away from this page
                // redirect.
                if (e.Source == ShellNavigationSource.ShellItemChanged && e.Current.Location.OriginalString.EndsWith("/saxutilities"))
                {
                    await Shell.Current.GoToAsync("//home");
                }
            };
            BindingContext = new SaxUtilitiesViewModel();
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Back first ends the login state without leaving.
            if((BindingContext as SaxUtilitiesViewModel).IsLogin)
            {
                (BindingContext as SaxUtilitiesViewModel).IsLogin = false;
                return true;
            }
            if ((BindingContext as SaxUtilitiesViewModel).GoToHomeCommand.CanExecute(null))
            {
                (BindingContext as SaxUtilitiesViewModel)?.GoToHomeCommand.Execute(null);
            }
            // Returning true always suppresses the default back navigation.
            return true;
        }
    }
}
