// Stand-in for Xamarin.Essentials Email, PhoneDialer, Launcher, Browser, Map, TextToSpeech and MainThread: the phone shows what is opened or spoken.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public EmailMessage() { }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = string.Join(", ", message?.To ?? new List<string>());
            StandIn.Phone.Show("email", "A: " + to + "\nOggetto: " + message?.Subject + "\n\n" + message?.Body);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            StandIn.Phone.Show("dialer", number);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            StandIn.Phone.Show("launcher", uri.ToString());
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode mode) => OpenAsync(new Uri(uri), new BrowserLaunchOptions { LaunchMode = mode });
        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => OpenAsync(new Uri(uri), options);
        public static Task OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            options ??= new BrowserLaunchOptions();
            StandIn.Phone.Show("browser", uri + (options.LaunchMode == BrowserLaunchMode.External ? " (browser esterno)" : "") + (options.TitleMode == BrowserTitleMode.Hide ? " (senza titolo)" : ""));
            return Task.CompletedTask;
        }
    }

    public class Placemark
    {
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public override string ToString() =>
            string.Join(", ", new[] { Thoroughfare, SubThoroughfare, PostalCode, Locality, AdminArea, CountryName }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            if (placemark == null) throw new ArgumentNullException(nameof(placemark));
            StandIn.Phone.Show("map", Named(options, placemark.ToString()));
            return Task.CompletedTask;
        }
        static string Named(MapLaunchOptions o, string where) => string.IsNullOrWhiteSpace(o?.Name) ? where : o.Name + ": " + where;
    }

    public class SpeechOptions
    {
        public float? Volume { get; set; }
        public float? Pitch { get; set; }
    }

    public static class TextToSpeech
    {
        static readonly SemaphoreSlim voice = new SemaphoreSlim(1, 1);
        public static async Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentNullException(nameof(text));
            if (options?.Volume is float v && (v < 0 || v > 1)) throw new ArgumentOutOfRangeException(nameof(options.Volume));
            if (options?.Pitch is float p && (p < 0 || p > 2)) throw new ArgumentOutOfRangeException(nameof(options.Pitch));
            await voice.WaitAsync(cancelToken);
            try
            {
                cancelToken.ThrowIfCancellationRequested();
                StandIn.Phone.Show("speak", text);
            }
            finally { voice.Release(); }
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (StandIn.UiThread.IsCurrent) action(); else StandIn.UiThread.Post(action);
        }
    }
}
