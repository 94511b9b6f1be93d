using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Speech;
using Android.Webkit;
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

    // The cookies the app's web views keep: all removed, done when Android says so.
    public class CookiesManager : ICookiesManager
    {
        public Task ClearAllCookies()
        {
            var cleared = new TaskCompletionSource<bool>();
            CookieManager.Instance.RemoveAllCookies(new ValueCallback(value => cleared.TrySetResult(true)));
            return cleared.Task;
        }

        class ValueCallback : Java.Lang.Object, IValueCallback
        {
            readonly Action<Java.Lang.Object> received;
            public ValueCallback(Action<Java.Lang.Object> received) { this.received = received; }
            public void OnReceiveValue(Java.Lang.Object value) => received(value);
        }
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

    // The microphone: what is recorded between start and stop, in the file whose path start returns.
    public class RecordAudio : IRecordAudio
    {
        MediaRecorder recorder;
        string recording;

        public Task<string> StartRecordAudioAsync()
        {
            recording = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "AudioRec_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".m4a");
            recorder?.Release();
            recorder = new MediaRecorder();
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.Mpeg4);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            recorder.SetOutputFile(recording);
            recorder.Prepare();
            recorder.Start();
            return Task.FromResult(recording);
        }

        public Task<Stream> StopRecordAudioAsync()
        {
            if (recorder == null) return Task.FromResult<Stream>(null);
            recorder.Stop();
            recorder.Release();
            recorder = null;
            if (!File.Exists(recording)) return Task.FromResult<Stream>(null);
            return Task.FromResult<Stream>(new MemoryStream(File.ReadAllBytes(recording)));
        }
    }

    // Android's speech recogniser: the words it hears go to the callback.
    public class SpeechToText : ISpeechToText
    {
        SpeechRecognizer recognizer;

        public Task SpeechRecognizerAsync(Action<string> callback)
        {
            recognizer?.Destroy();
            recognizer = SpeechRecognizer.CreateSpeechRecognizer(MainActivity.Instance);
            recognizer.SetRecognitionListener(new RecognitionListener(callback));
            var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
            intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
            recognizer.StartListening(intent);
            return Task.CompletedTask;
        }

        public Task StopRecording() { recognizer?.StopListening(); return Task.CompletedTask; }
        public Task CancelRecording() { recognizer?.Cancel(); return Task.CompletedTask; }

        class RecognitionListener : Java.Lang.Object, IRecognitionListener
        {
            readonly Action<string> callback;
            public RecognitionListener(Action<string> callback) { this.callback = callback; }

            public void OnResults(Bundle results)
            {
                var words = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
                if (words != null && words.Count > 0) callback(words[0]);
            }
        }
    }
}
