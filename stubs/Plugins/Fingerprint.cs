// Stand-in for Plugin.Fingerprint: the phone's user lays a finger (answers yes/no).
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable, Denied }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
        public string Title { get; }
        public string Reason { get; }
    }

    public interface IAuthenticationResult
    {
        bool Authenticated { get; }
    }

    public class FingerprintAuthenticationResult : IAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new PhoneFingerprint();
    }

    class PhoneFingerprint : IFingerprint
    {
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var answer = StandIn.Phone.Ask("fingerprint", config.Title + "\n" + config.Reason, "yes", "no")?.Trim().ToLowerInvariant();
            var result = answer switch
            {
                "yes" or "y" or "si" or "sì" => new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded },
                "no" or "n" => new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Failed, ErrorMessage = "Impronta non riconosciuta" },
                _ => new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled, ErrorMessage = "Autenticazione annullata" },
            };
            return Task.FromResult(result);
        }
    }
}
