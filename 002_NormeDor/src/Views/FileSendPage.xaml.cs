/*
 * Binds the page to a new FileSendViewModel, runs its file-selection command each time the page
 * appears and its dispose command when it leaves, and sets the send button's label to suit the
 * orientation.
 */
namespace NormeDor.Views {
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using NormeDor.ViewModels;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FileSendPage : ContentPage {
		private double width;
		private double height;
		private FileSendViewModel viewModel;
		
		public FileSendPage() {
			this.InitializeComponent();
			base.BindingContext = viewModel = new FileSendViewModel();
		}
		
		protected override void OnAppearing() {
			base.OnAppearing();
			// CanExecute lets the view model decline the command, and then nothing runs.
			if (viewModel.SelectSendFileCommand.CanExecute(null)) {
				viewModel.SelectSendFileCommand.Execute(null);
			}
		}
		
		protected override void OnDisappearing() {
			if (viewModel.DisposeCommand.CanExecute(null)) {
				viewModel.DisposeCommand.Execute(null);
			}
			base.OnDisappearing();
		}
		
		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);
			// The stored size skips calls where the dimensions have not changed.
			if (width != this.width || height != this.height) {
				this.width = width;
				this.height = height;
				// Wider than tall, for example 800 by 480, keeps the label on one line; portrait
				// or square puts a line break before the last word.
				if (width > height) {
					BtnSend.ButtonActionText = "Scegli altro File e Invia";
				} else {
					BtnSend.ButtonActionText = "Scegli altro File e" + Environment.NewLine + "Invia";
				}
			}
		}
	}
}
