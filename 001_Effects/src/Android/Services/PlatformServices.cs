using System.Net.Http;
using System.Threading.Tasks;
using Android.Widget;
using NormeDor.Services.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.ToastService))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.CloseApplication))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.CookiesManager))]
[assembly: Xamarin.Forms.Dependency(typeof(FOG.Droid.Services.HttpClientHandlerService))]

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
}
