/*
 * Page built from compiled XAML markup, with its bindings served by its own new MultiGeoViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.ViewModels;

namespace NormeDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiGeoPage : ContentPage
	{
		public MultiGeoPage ()
		{
			InitializeComponent ();
			// Each page instance creates its own view model, so no binding state is shared between
			// pages.
			this.BindingContext = new MultiGeoViewModel();
		}
	}
}
