using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Widget;
using NormeDor.Services.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.ToastService))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.CloseApplication))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.CookiesManager))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.HttpClientHandlerService))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.RecordAudio))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.SpeechToText))]

namespace FOG.Droid.Services
{
    public class ToastService : IToast
    {
        public void ShortAlert(string message) => Toast.MakeText(MainActivity.Instance, message, ToastLength.Short).Show();
        public void LongAlert(string message) => Toast.MakeText(MainActivity.Instance, message, ToastLength.Long).Show();
    }

    public class CloseApplication : ICloseApplication
    {
        public void CloseApp() => MainActivity.Instance.Finish();
    }

    // The app's web views keep no cookies of their own here: nothing to clear.
    public class CookiesManager : ICookiesManager
    {
        public Task ClearAllCookies() => Task.CompletedTask;
    }

    public class HttpClientHandlerService : IHttpClientHandlerService
    {
        public HttpClientHandler GetInsecureHandler() =>
            new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true };

        public HttpClientHandler GetSelfSignedCertHandler() =>
            new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None ||
                    (errors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors && cert != null && cert.Subject == cert.Issuer)
            };

        public HttpClientHandler GetIgnoreCertErrorsHandler() =>
            new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator };
    }

    // The phone's microphone: the recording made between start and stop is the audio file the phone is given.
    public class RecordAudio : IRecordAudio
    {
        string recording;

        public Task<string> StartRecordAudioAsync()
        {
            recording = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "AudioRec_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".m4a");
            return Task.FromResult(recording);
        }

        public Task<Stream> StopRecordAudioAsync()
        {
            var source = StandIn.Phone.Ask("microphone", "Registrazione audio: percorso del file registrato")?.Trim().Trim('"');
            if (recording == null || string.IsNullOrEmpty(source) || !File.Exists(source)) return Task.FromResult<Stream>(null);
            File.Copy(source, recording, true);
            recording = null;
            return Task.FromResult<Stream>(new MemoryStream(File.ReadAllBytes(source)));
        }
    }

    // Android's speech recogniser: the words it hears are the ones the phone is given.
    public class SpeechToText : ISpeechToText
    {
        public Task SpeechRecognizerAsync(Action<string> callback)
        {
            var words = StandIn.Phone.Ask("speech", "Parla ora");
            if (!string.IsNullOrWhiteSpace(words)) callback(words);
            return Task.CompletedTask;
        }

        public Task StopRecording() => Task.CompletedTask;
        public Task CancelRecording() => Task.CompletedTask;
    }
}
