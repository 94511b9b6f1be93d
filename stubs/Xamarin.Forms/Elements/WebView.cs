// Stand-in for Xamarin.Forms: WebView and its sources (no browser engine: Navigating/Navigated events, no script execution).
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }
    public enum WebNavigationResult { Success = 1, Cancel = 2, Timeout = 3, Failure = 4 }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) { NavigationEvent = navigationEvent; Source = source; Url = url; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) { Result = result; }
        public WebNavigationResult Result { get; }
    }

    public abstract class WebViewSource : BindableObject
    {
        internal event EventHandler SourceChanged;
        protected void OnSourceChanged() => SourceChanged?.Invoke(this, EventArgs.Empty);
        internal abstract string Location { get; }
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null,
            propertyChanged: (b, o, n) => ((UrlWebViewSource)b).OnSourceChanged());
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
        internal override string Location => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null,
            propertyChanged: (b, o, n) => ((HtmlWebViewSource)b).OnSourceChanged());
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null,
            propertyChanged: (b, o, n) => ((HtmlWebViewSource)b).OnSourceChanged());
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
        internal override string Location => Html == null ? null : BaseUrl ?? "about:blank";
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, o, n) => ((WebView)b).OnSourcePropertyChanged((WebViewSource)o, (WebViewSource)n));

        [TypeConverter(typeof(WebViewSourceTypeConverter))]
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        void OnSourcePropertyChanged(WebViewSource oldValue, WebViewSource newValue)
        {
            if (oldValue != null) oldValue.SourceChanged -= OnSourceChanged;
            if (newValue != null) { newValue.SourceChanged += OnSourceChanged; newValue.BindingContext = BindingContext; }
            OnSourceChanged(newValue, EventArgs.Empty);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Source != null) Source.BindingContext = BindingContext;
        }

        void OnSourceChanged(object sender, EventArgs e)
        {
            var url = Source?.Location;
            if (string.IsNullOrEmpty(url)) return;
            Go(WebNavigationEvent.NewPage, url);
        }

        bool Go(WebNavigationEvent kind, string url)
        {
            var args = new WebNavigatingEventArgs(kind, Source, url);
            Navigating?.Invoke(this, args);
            if (args.Cancel) { Navigated?.Invoke(this, new WebNavigatedEventArgs(kind, Source, url, WebNavigationResult.Cancel)); return false; }
            Navigated?.Invoke(this, new WebNavigatedEventArgs(kind, Source, url, WebNavigationResult.Success));
            return true;
        }

        // No script engine here: the script is handed to the phone, and the result is null as for a script returning nothing.
        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            if (!string.IsNullOrEmpty(script)) StandIn.Phone.Show("javascript", script);
            return Task.FromResult<string>(null);
        }
    }

    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value == null ? throw new InvalidOperationException("Cannot convert null into WebViewSource") : new UrlWebViewSource { Url = value };
    }
}
