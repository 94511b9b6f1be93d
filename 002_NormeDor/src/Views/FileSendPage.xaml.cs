namespace NormeDor.Views {
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FileSendPage : global::Xamarin.Forms.ContentPage {
		private System.Double width;
		private System.Double height;
		private NormeDor.ViewModels.FileSendViewModel viewModel;
		
		public FileSendPage() {
			this.InitializeComponent();
			base.BindingContext = viewModel = new NormeDor.ViewModels.FileSendViewModel();
		}
		
		protected override void OnAppearing() {
			base.OnAppearing();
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
		
		protected override void OnSizeAllocated(System.Double width, System.Double height) {
			base.OnSizeAllocated(width, height);
			if (width != this.width || height != this.height) {
				this.width = width;
				this.height = height;
				if (width > height) {
					BtnSend.ButtonActionText = "Scegli altro File e Invia";
				} else {
					BtnSend.ButtonActionText = "Scegli altro File e" + System.Environment.NewLine + "Invia";
				}
			}
		}
	}
}
