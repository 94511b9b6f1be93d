using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.Services;
using NormeDor.ViewModels;
using System;

namespace NormeDor.Views
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HomeOPPage : ContentPage
{
	HomeOPViewModel viewModel;

	public HomeOPPage() {
		InitializeComponent();

		// https://stackoverflow.com/a/51195982
		// Ensure that Shell only has a single stack and doesn't have a moment where it temporarily has no pages in the stack.
		Shell.Current.Navigating += async (sender, e) =>
		{
			if (e.Source == ShellNavigationSource.Pop &&
			e.Current.Location.OriginalString.EndsWith("/homepaz"))
			{
				await Shell.Current.GoToAsync("//home");
			}
		};

		BindingContext = viewModel = new HomeOPViewModel("ChatPage", "VideoChatPage");
	}

	protected override void OnAppearing() {
		base.OnAppearing();

		// Load Fennera Services
		if (viewModel.LoadFenneraServicesCommand.CanExecute("false"))
			viewModel.LoadFenneraServicesCommand.Execute("false");
	}

	protected override bool OnBackButtonPressed() {
		if (viewModel.IsLogin)
		{
			viewModel.IsLogin = false;
		}
		else
		{
			// In caso di tasto back di Android (relativo all'activity) esegue il pop in stack di navigazione
			if (viewModel.GoToHomeCommand.CanExecute(null))
				viewModel.GoToHomeCommand.Execute(null);
		}

		return true;
	}
}
}
