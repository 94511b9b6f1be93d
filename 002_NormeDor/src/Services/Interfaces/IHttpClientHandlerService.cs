/*
 * Declares three factory methods, each returning an HttpClientHandler for use with HttpClient.
 */
using System.Net.Http;

namespace NormeDor.Services.Interfaces
{
    public interface IHttpClientHandlerService
    {
        HttpClientHandler GetIgnoreCertErrorsHandler();
        HttpClientHandler GetInsecureHandler();
        HttpClientHandler GetSelfSignedCertHandler();
    }
}
