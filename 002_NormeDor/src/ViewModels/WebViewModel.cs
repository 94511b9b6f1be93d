/*
 * Feeds a WebView from Shell query parameters: url sets the source address, usertype is reduced to
 * OP or Paz, and js holds a script that runs in the page after every navigation.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(UserType), "usertype")]
    [QueryProperty(nameof(ReceiverUrl), "url")]
    [QueryProperty(nameof(JavaScript), "js")]
    public class WebViewModel : BaseViewModel
    {
        public UrlWebViewSource Url { get; private set; }
        public string ReceiverUrl
        {
            // Url is created in the constructor, so the address is written into that existing
            // source.
            set { Url.Url = Uri.UnescapeDataString(value); }
        }

        private string userType = "Paz";
        public string UserType
        {
            set
            {
                var userType = Uri.UnescapeDataString(value);

                // Any value other than OP, including an unknown one, ends up as Paz.
                if (userType == "OP")
                    this.userType = "OP";
                else if (userType == "Paz")
                    this.userType = "Paz";
                else
                    this.userType = "Paz";
            }
        }

        private string javaScript = string.Empty;
        public string JavaScript { set { javaScript = Uri.UnescapeDataString(value); } }

        public WebViewModel(WebView webView)
        {
            Title = string.Empty;

            Url = new UrlWebViewSource();

            // Runs on every navigation, including later ones inside the page, and reads the script
            // field as it stands at that time.
            webView.Navigated += async (object sender, WebNavigatedEventArgs e) =>
            {
                await webView.EvaluateJavaScriptAsync(javaScript);
            };
        }
    }
}
