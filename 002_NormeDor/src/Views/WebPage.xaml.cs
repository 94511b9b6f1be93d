/*
 * Builds the page, binds it to a WebViewModel wrapping the WebViewMain control, and ignores back
 * presses.
 */
#region

using NormeDor.ViewModels;
using Xamarin.Forms;

#endregion

namespace NormeDor.Views
{
    public partial class WebPage
    {
        public WebPage()
        {
            InitializeComponent();
            BindingContext = new WebViewModel(WebViewMain);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not closed.
            return true;
        }
    }
}
