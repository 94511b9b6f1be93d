/*
 * Sends HTTP requests to the app's web API through one shared HttpClient held by a lazily created
 * singleton, whose handler is chosen once from the app's certificate options. Each request method
 * follows the same path: map the method, optionally append device parameters to the query string,
 * and build a fresh HttpRequestMessage. That message gets an Accept header, an "IAm: App" header,
 * an optional Accept-Version and Basic authentication, then an optional body. The method then
 * checks connectivity and server reachability, sends, and turns non-success statuses into
 * exceptions. When the server is unreachable, IsLANErrorEvaluate picks an explanatory message from
 * the configured server address and throws it. The generic JsonRequestAsync<T> can retry on
 * HttpRequestException up to a fixed count; the older variants return strings or objects, and one
 * uploads a stream in numbered chunks tied by a session id.
 */
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.Services
{
    /// <summary>
    /// Sealed singleton: the constructor is private, so every caller goes through Instance and
    /// reuses the single HttpClient.
    /// </summary>
    sealed class RESTClient
    {
        /// <summary>
        /// Only these four values are mapped to an HttpMethod in JsonRequestAsync&lt;T&gt;.
        /// </summary>
        internal enum HTTPMETHOD {GET = 0, POST, PUT, DELETE }
        /// <summary>
        /// Seconds allowed for the reachability probe that runs before each send.
        /// </summary>
        const double TIMEOUTPING = 10;
        /// <summary>
        /// Upload chunk size: 1048576 bytes, i.e. 1 MiB per part.
        /// </summary>
        const int BUFFERSIZE = 1048576;
        /// <summary>
        /// Maximum number of attempts JsonRequestAsync&lt;T&gt; makes when retry is enabled.
        /// </summary>
        const uint RETRYTIMESMAX = 10;
        /// <summary>
        /// Milliseconds waited after each failed attempt in JsonRequestAsync&lt;T&gt;.
        /// </summary>
        const int RETRYTIMESDELAY = 500;
        /// <summary>
        /// Prefix matched against an HttpRequestException message; when it matches and retry is
        /// off, the error is replaced with a generic communication message.
        /// </summary>
        const string HTTP_REQUEST_EXCEPTION_RETRY = "Error while copying content to a stream.";
        /// <summary>
        /// Base text of every exception thrown by IsLANErrorEvaluate.
        /// </summary>
        const string HTTP_REVERSE_PROXY_ERROR = "Impossibile raggiungere il Server al momento";

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor at most once, on the
        /// first read of Instance, so Application.Current and its PreSets must already exist by
        /// then.
        /// </summary>
        static readonly Lazy<RESTClient> lazy = new Lazy<RESTClient>(() => new RESTClient());
        internal static RESTClient Instance => lazy.Value;
        /// <summary>
        /// Shared by all requests for the singleton's lifetime; the handler options are read only
        /// in the constructor, so changing them later has no effect on this client.
        /// </summary>
        readonly HttpClient client;

        RESTClient()
        {
            // Options are checked in priority order: insecure, then self-signed certificate, then
            // ignore HTTPS errors. The first one that is true decides the handler, and if none is
            // set the default HttpClient handler is used.
            if (((App)Application.Current).PreSets.Options.GetOption<bool>(Models.Options.Keyword.RESTCLIENT_INSECURE))
            {
                // Handlers come from the platform-specific IHttpClientHandlerService registered
                // with DependencyService.
                client = new HttpClient(DependencyService.Get<IHttpClientHandlerService>().GetInsecureHandler());
            }
            else if (((App)Application.Current).PreSets.Options.GetOption<bool>(Models.Options.Keyword.RESTCLIENT_SELF_SIGNED_CERT))
            {
                client = new HttpClient(DependencyService.Get<IHttpClientHandlerService>().GetSelfSignedCertHandler());
            }
            else if (((App)Application.Current).PreSets.Options.GetOption<bool>(Models.Options.Keyword.RESTCLIENT_HTTPS_IGNORE_ERRORS))
            {
                client = new HttpClient(DependencyService.Get<IHttpClientHandlerService>().GetIgnoreCertErrorsHandler());
            }
            else
            {
                client = new HttpClient();
            }
        }

        /// <summary>
        /// Always throws, since every branch ends in an exception, so callers use it as the failure
        /// path after a reachability check fails. The message depends on the url_webapi resource:
        /// an IPv4 host suggests a LAN server and asks to check the local WiFi connection.
        /// Otherwise, when WiFi is among the active profiles, it asks to make sure mobile data is
        /// enabled; otherwise it gives just the base text.
        /// </summary>
        void IsLANErrorEvaluate()
        {
            //Verifica se è un server LAN...
            string myServerAddress = Application.Current.Resources["url_webapi"].ToString();
            if (!string.IsNullOrWhiteSpace(myServerAddress))
            {
                // Strips the scheme so that the host is the first segment of what remains.
                myServerAddress = myServerAddress.Replace("http://", "").Replace("https://", "");
                if (NetUtils.IsAddressIPv4(myServerAddress.Split(':', '/')[0]))
                {
                    throw new Exception(HTTP_REVERSE_PROXY_ERROR + "." + Environment.NewLine +
                    "Nel caso in cui il server sia in LAN, verificare che il dispositivo sia connesso alla rete WiFi locale.");
                }
                else if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    // A named host is unreachable while WiFi is active, so the message suggests
                    // enabling mobile data.
                    throw new Exception(HTTP_REVERSE_PROXY_ERROR + Environment.NewLine +
                    "Riprovare dopo essersi assicurati che i dati mobili siano abilitati");
                }
                else
                {
                    throw new Exception(HTTP_REVERSE_PROXY_ERROR);
                }
            }
            else
            {
                // A blank address gives only the base message.
                throw new Exception(HTTP_REVERSE_PROXY_ERROR);
            }
        }

        /// <summary>
        /// Returns the response body as text. The method name is compared case-insensitively and
        /// anything unrecognised becomes GET. Device parameters, including the device GUID read
        /// from SecureStorage, are appended to the path without escaping.
        /// </summary>
        internal async Task<string> StringRequestAsync_OLD(string httpMethod, string path, object item = null, ISaxUser saxUser = null, string version = "")
        {
            #region Impostazione HttpMethod

            HttpMethod myHttpMethod;
            switch (httpMethod.ToLower())
            {
                case "get": myHttpMethod = HttpMethod.Get; break;
                case "post": myHttpMethod = HttpMethod.Post; break;
                case "put": myHttpMethod = HttpMethod.Put; break;
                case "delete": myHttpMethod = HttpMethod.Delete; break;
                default: myHttpMethod = HttpMethod.Get; break;
            }
            #endregion

            // ## + parametri dispositivo (come ad esempio guid, nome, modello, ecc.)
            if (path.Contains("?")) { path += "&"; } else { path += "?"; };
            // The separator chosen above keeps any existing query: "?" when there is none, "&"
            // otherwise.
            path += "deviceguid=" + await SecureStorage.GetAsync(App.Consts.DEVICE_GUID) + "&devicename=" + DeviceInfo.Name + "&devicemodel=" + DeviceInfo.Model +
                "&devicemanufacturer=" + DeviceInfo.Manufacturer + "&deviceidiom=" + DeviceInfo.Idiom.ToString() + "&devicetype=" + DeviceInfo.DeviceType.ToString() +
                "&deviceplatform=" + DeviceInfo.Platform.ToString() + "&deviceversion=" + DeviceInfo.VersionString.ToString();

            var myURI = new Uri(path);
            using (var myRequest = new HttpRequestMessage(myHttpMethod, myURI))
            {
                myRequest.Headers.Accept.Clear();
                // Asks for plain text, matching the raw string returned on success.
                myRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                myRequest.Headers.Add("IAm", "App");

                if (!string.IsNullOrWhiteSpace(version))
                {
                    myRequest.Headers.Add("Accept-Version", version);
                }

                // ## aggiunge l'autenticazione base se presente
                if (saxUser == null)
                {
                    // Without a user, the Basic credentials are the fixed name "ClientApp" and, as
                    // password, the Crypto.SHA1 digest of that name, the local date as yyyyMMdd
                    // and the name again. The digest is rendered as uppercase hex with the dashes
                    // removed, so the password changes at each local midnight.
                    myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                      Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", "ClientApp",
                      BitConverter.ToString(Crypto.SHA1(Encoding.UTF8.GetBytes("ClientApp" + DateTime.Now.ToString("yyyyMMdd") + "ClientApp"))).Replace("-", "")))));
                }
                else
                {
                    // With a user, "username:password" is encoded with UTF-8 and Base64.
                    myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                      Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", saxUser.Username, saxUser.Password))));
                }

                //Preparazione del body della richiesta (opzionale)
                if (item is string)
                {
                    // A string body is sent unchanged as text/plain; any other non-null object
                    // goes as JSON via Serializer; null sends no body.
                    myRequest.Content = new StringContent(item.ToString(), Encoding.UTF8, "text/plain");
                }
                else if (item != null)
                {
                    myRequest.Content = new StringContent(Serializer.SerializeContent(item), Encoding.UTF8, "application/json");
                }

                // ## verifica la connessione internet e quella al server
                if (!CrossConnectivity.Current.IsConnected) throw new Exception("Connessione ad Internet assente");
                // A failed reachability probe never falls through to the send, because
                // IsLANErrorEvaluate always throws.
                if (!await CrossConnectivity.Current.IsRemoteReachable(myURI, TimeSpan.FromSeconds(TIMEOUTPING)))
                {
                    IsLANErrorEvaluate();
                }

                #region Invio della richiesta
                // ResponseContentRead buffers the whole body before the status is checked.
                using (HttpResponseMessage myResponse = await client.SendAsync(myRequest, HttpCompletionOption.ResponseContentRead, CancellationToken.None))
                {
                    if (myResponse.IsSuccessStatusCode)
                    {
                        return await myResponse.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // Only 401 becomes a RESTException; every other failure status becomes a
                        // plain Exception with the status name and reason phrase.
                        if (myResponse.StatusCode == HttpStatusCode.Unauthorized)
                            throw new RESTException("Credenziali d'accesso errate. Riprovare");
                        throw new Exception("Errore " + myResponse.StatusCode.ToString() + ": " + myResponse.ReasonPhrase);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// JSON counterpart of StringRequestAsync_OLD, with the same method mapping, device
        /// parameters, authentication and body rules. It asks for application/json and returns what
        /// Serializer.DeserializeResponse produces from the response.
        /// </summary>
        internal async Task<object> JsonRequestAsync_OLD(string httpMethod, string path, object item = null, ISaxUser saxUser = null, string version = "")
        {
            #region Impostazione HttpMethod

            HttpMethod myHttpMethod;
            switch (httpMethod.ToLower())
            {
                case "get": myHttpMethod = HttpMethod.Get; break;
                case "post": myHttpMethod = HttpMethod.Post; break;
                case "put": myHttpMethod = HttpMethod.Put; break;
                case "delete": myHttpMethod = HttpMethod.Delete; break;
                default: myHttpMethod = HttpMethod.Get; break;
            }
            #endregion

            // ## + parametri dispositivo (come ad esempio guid, nome, modello, ecc.)
            if (path.Contains("?")) { path += "&"; } else { path += "?"; };
            path += "deviceguid=" + await SecureStorage.GetAsync(App.Consts.DEVICE_GUID) + "&devicename=" + DeviceInfo.Name + "&devicemodel=" + DeviceInfo.Model +
                "&devicemanufacturer=" + DeviceInfo.Manufacturer + "&deviceidiom=" + DeviceInfo.Idiom.ToString() + "&devicetype=" + DeviceInfo.DeviceType.ToString() +
                "&deviceplatform=" + DeviceInfo.Platform.ToString() + "&deviceversion=" + DeviceInfo.VersionString.ToString();

            // Stays null unless the response succeeds; it is also passed into DeserializeResponse.
            TRender result = null;
            var myURI = new Uri(path);
            using (var myRequest = new HttpRequestMessage(myHttpMethod, myURI))
            {
                myRequest.Headers.Accept.Clear();
                myRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                myRequest.Headers.Add("IAm", "App");

                if (!string.IsNullOrWhiteSpace(version))
                {
                    myRequest.Headers.Add("Accept-Version", version);
                }

                // ## aggiunge l'autenticazione base se presente
                if (saxUser == null)
                {
                    myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                      Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", "ClientApp",
                      BitConverter.ToString(Crypto.SHA1(Encoding.UTF8.GetBytes("ClientApp" + DateTime.Now.ToString("yyyyMMdd") + "ClientApp"))).Replace("-", "")))));
                }
                else
                {
                    myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                      Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", saxUser.Username, saxUser.Password))));
                }

                //Preparazione del body della richiesta (opzionale)
                if (item is string)
                {
                    myRequest.Content = new StringContent(item.ToString(), Encoding.UTF8, "text/plain");
                }
                else if (item != null)
                {
                    myRequest.Content = new StringContent(Serializer.SerializeContent(item), Encoding.UTF8, "application/json");
                }

                // ## verifica la connessione internet e quella al server
                if (!CrossConnectivity.Current.IsConnected) throw new Exception("Connessione ad Internet assente");
                if (!await CrossConnectivity.Current.IsRemoteReachable(myURI, TimeSpan.FromSeconds(TIMEOUTPING)))
                {
                    IsLANErrorEvaluate();
                }

                #region Invio della richiesta
                using (HttpResponseMessage myResponse = await client.SendAsync(myRequest, HttpCompletionOption.ResponseContentRead, CancellationToken.None))
                {
                    if (myResponse.IsSuccessStatusCode)
                    {
                        result = await Serializer.DeserializeResponse(result, myResponse);
                    }
                    else
                    {
                        // Here a 401 throws a plain Exception rather than RESTException, so
                        // handlers that catch only RESTException do not see it.
                        if (myResponse.StatusCode == HttpStatusCode.Unauthorized)
                            throw new Exception("Credenziali d'accesso errate. Riprovare");
                        throw new Exception("Errore " + myResponse.StatusCode.ToString() + ": " + myResponse.ReasonPhrase);
                    }
                }
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Generic JSON request whose body is deserialized into T with Newtonsoft.Json. With retry
        /// set, each HttpRequestException is retried up to RETRYTIMESMAX attempts with
        /// RETRYTIMESDELAY between them, after which an HttpRequestException is thrown; without
        /// retry, exceptions propagate.
        /// </summary>
        internal async Task<T> JsonRequestAsync<T>
            (HTTPMETHOD httpMethod = HTTPMETHOD.GET, string uri = "/", object objToSend = null, ISaxUser saxUser = null, string version = "", bool addDefaultParams = true, bool retry = false) where T : class
        {

            #region Impostazione HttpMethod

            // With no default case, any value outside the four HTTPMETHOD members leaves this
            // null.
            HttpMethod myHttpMethod = null;
            switch (httpMethod)
            {
                case HTTPMETHOD.GET: myHttpMethod = HttpMethod.Get; break;
                case HTTPMETHOD.POST: myHttpMethod = HttpMethod.Post; break;
                case HTTPMETHOD.PUT: myHttpMethod = HttpMethod.Put; break;
                case HTTPMETHOD.DELETE : myHttpMethod = HttpMethod.Delete; break;
            }
            #endregion

            // When addDefaultParams is false, the uri is used exactly as given; unlike the older
            // methods, no device GUID is ever added.
            if (addDefaultParams)
            {
                // ## + parametri dispositivo (come ad esempio nome, modello, ecc.)
                if (uri.Contains("?")) { uri += "&"; } else { uri += "?"; };
                // Name, model and manufacturer are free text, so they are escaped; the other
                // values are appended as produced.
                uri += "devicename=" + Uri.EscapeDataString(DeviceInfo.Name) + "&devicemodel=" + Uri.EscapeDataString(DeviceInfo.Model) +
                    "&devicemanufacturer=" + Uri.EscapeDataString(DeviceInfo.Manufacturer) + "&deviceidiom=" + DeviceInfo.Idiom.ToString() + "&devicetype=" + DeviceInfo.DeviceType.ToString() +
                    "&deviceplatform=" + DeviceInfo.Platform.ToString() + "&deviceversion=" + DeviceInfo.VersionString.ToString();
            }
            // Counts failed attempts: the tenth failure raises it to 10, the test 10 < 10 fails
            // and the loop exits, so at most 10 attempts are made.
            uint retryCount = 0;
            do
            {
                var myURI = new Uri(uri);
                // A new HttpRequestMessage per attempt is needed because HttpClient refuses to
                // send the same message twice; this also recomputes the daily ClientApp password
                // on each attempt.
                using (var myRequest = new HttpRequestMessage(myHttpMethod, myURI))
                {
                    myRequest.Headers.Accept.Clear();
                    myRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myRequest.Headers.Add("IAm", "App");

                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        myRequest.Headers.Add("Accept-Version", version);
                    }

                    // ## aggiunge l'autenticazione base se presente    
                    if (saxUser == null)
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", "ClientApp",
                          BitConverter.ToString(Crypto.SHA1(Encoding.UTF8.GetBytes("ClientApp" + DateTime.Now.ToString("yyyyMMdd") + "ClientApp"))).Replace("-", "")))));
                    }
                    else
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", saxUser.Username, saxUser.Password))));
                    }

                    //Preparazione del body della richiesta (opzionale)
                    if (objToSend is string)
                    {
                        myRequest.Content = new StringContent(objToSend.ToString(), Encoding.UTF8, "text/plain");
                    }
                    else if (objToSend != null)
                    {
                        // Serialized with Newtonsoft.Json, matching the deserializer used for the
                        // response.
                        myRequest.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(objToSend), Encoding.UTF8, "application/json");
                    }

                    // ## verifica la connessione internet e quella al server
                    if (!CrossConnectivity.Current.IsConnected) throw new Exception("Connessione ad Internet assente");
                    // These checks sit outside the try, so a missing connection or unreachable
                    // server is never retried, even with retry set.
                    if (!await CrossConnectivity.Current.IsRemoteReachable(myURI, TimeSpan.FromSeconds(TIMEOUTPING)))
                    {
                        IsLANErrorEvaluate();
                    }
                    #region Invio della richiesta
                    try
                    {
                        // The default completion option also buffers the full response content.
                        using (HttpResponseMessage myResponse = await client.SendAsync(myRequest))
                        {
                            if (myResponse.IsSuccessStatusCode)
                            {
                                // A 201 Created returns the Location header, a Uri, through an as
                                // cast, so the caller gets it only when T is Uri or a base of it;
                                // for any other T the result is null.
                                if (myResponse.StatusCode == HttpStatusCode.Created) return myResponse.Headers.Location as T;
                                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(await myResponse.Content.ReadAsStringAsync());
                            }
                            else
                            {
                                if (myResponse.StatusCode == HttpStatusCode.Unauthorized)
                                    throw new RESTException("Credenziali d'accesso errate. Riprovare");
                                else if (myResponse.StatusCode == HttpStatusCode.NotFound)
                                    throw new RESTException("Non trovato.");
                                else if (myResponse.StatusCode == HttpStatusCode.Forbidden)
                                    throw new RESTException(myResponse.ReasonPhrase ?? "Accesso negato");
                                // Status codes other than 401, 404 and 403 end here with the
                                // status name and reason phrase.
                                throw new Exception("Errore " + myResponse.StatusCode.ToString() + ": " + myResponse.ReasonPhrase);
                            }
                        }
                    }
                    catch (HttpRequestException myException)
                    {
                        // continue jumps to the while test, which increments retryCount before
                        // comparing, so this delay also runs after the last failed attempt.
                        if (retry)
                        {
                            await Task.Delay(RETRYTIMESDELAY);
                            continue;
                        }
                        else
                        {
                            // Without retry, a stream copy failure becomes a generic communication
                            // error, while any other HttpRequestException is rethrown with its
                            // stack intact.
                            if (myException.Message.StartsWith(HTTP_REQUEST_EXCEPTION_RETRY))
                            {
                                throw new Exception("Errore di comunicazione. Riprovare");
                            }
                            throw;
                        }
                    }
                    #endregion
                }
            } while (retry && ++retryCount < RETRYTIMESMAX);
            // Reached with retry set only after RETRYTIMESMAX failed attempts, because every
            // attempt that gets a response returns or throws from inside the loop.
            if (retry) throw new HttpRequestException("Errore di comunicazione. Riprovare");
            return default;
        }

        /// <summary>
        /// Variant that unwraps the response through TApplicationJSON and, on HttpRequestException,
        /// retries every second with no attempt limit. A successful response whose payload is a
        /// TResultAndMsg with Result false becomes a RESTException carrying its Msg; otherwise the
        /// unwrapped Clazz is returned.
        /// </summary>
        internal async Task<object> JsonRequestAsync_Optimized_OLD(string httpMethod, string path, object item = null, ISaxUser saxUser = null, string version = "")
        {
            #region Impostazione HttpMethod

            HttpMethod myHttpMethod;
            switch (httpMethod.ToLower())
            {
                case "get": myHttpMethod = HttpMethod.Get; break;
                case "post": myHttpMethod = HttpMethod.Post; break;
                case "put": myHttpMethod = HttpMethod.Put; break;
                case "delete": myHttpMethod = HttpMethod.Delete; break;
                default: myHttpMethod = HttpMethod.Get; break;
            }
            #endregion

            // ## + parametri dispositivo (come ad esempio guid, nome, modello, ecc.)
            if (path.Contains("?")) { path += "&"; } else { path += "?"; };
            path += "deviceguid=" + await SecureStorage.GetAsync("device.guid") + "&devicename=" + DeviceInfo.Name + "&devicemodel=" + DeviceInfo.Model +
                "&devicemanufacturer=" + DeviceInfo.Manufacturer + "&deviceidiom=" + DeviceInfo.Idiom.ToString() + "&devicetype=" + DeviceInfo.DeviceType.ToString() +
                "&deviceplatform=" + DeviceInfo.Platform.ToString() + "&deviceversion=" + DeviceInfo.VersionString.ToString();

            object result = null;
            // Set on each HttpRequestException and cleared on success; error statuses throw out of
            // the loop instead.
            bool retry = false;
            do
            {
                var myURI = new Uri(path);
                using (var myRequest = new HttpRequestMessage(myHttpMethod, myURI))
                {
                    myRequest.Headers.Accept.Clear();
                    myRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myRequest.Headers.Add("IAm", "App");

                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        myRequest.Headers.Add("Accept-Version", version);
                    }

                    // ## aggiunge l'autenticazione base se presente
                    if (saxUser == null)
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", "ClientApp",
                          BitConverter.ToString(Crypto.SHA1(Encoding.UTF8.GetBytes("ClientApp" + DateTime.Now.ToString("yyyyMMdd") + "ClientApp"))).Replace("-", "")))));
                    }
                    else
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", saxUser.Username, saxUser.Password))));
                    }

                    //Preparazione del body della richiesta (opzionale)
                    if (item is string)
                    {
                        myRequest.Content = new StringContent(item.ToString(), Encoding.UTF8, "text/plain");
                    }
                    else if (item != null)
                    {
                        myRequest.Content = new StringContent(Serializer.SerializeContent(item), Encoding.UTF8, "application/json");
                    }

                    // ## verifica la connessione internet e quella al server
                    if (!CrossConnectivity.Current.IsConnected) throw new Exception("Connessione ad Internet assente");
                    if (!await CrossConnectivity.Current.IsRemoteReachable(myURI, TimeSpan.FromSeconds(TIMEOUTPING)))
                    {
                        IsLANErrorEvaluate();
                    }

                    #region Invio della richiesta
                    try
                    {
                        using (HttpResponseMessage myResponse = await client.SendAsync(myRequest, HttpCompletionOption.ResponseContentRead, CancellationToken.None))
                        {
                            if (myResponse.IsSuccessStatusCode)
                            {
                                var myResult = new TApplicationJSON();
                                await myResult.DeserializeFrom(myResponse.Content);
                                // A 2xx status alone is not success here: the payload's own Result
                                // flag is checked as well.
                                if (myResult.Clazz is TResultAndMsg myResultAndMsg && !myResultAndMsg.Result)
                                    throw new RESTException(myResultAndMsg.Msg);
                                result = myResult.Clazz;
                                retry = false;
                            }
                            else
                            {
                                if (myResponse.StatusCode == HttpStatusCode.Unauthorized)
                                    throw new RESTException("Credenziali d'accesso errate. Riprovare");
                                throw new Exception("Errore " + myResponse.StatusCode.ToString() + ": " + myResponse.ReasonPhrase);
                            }
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // The loop repeats after this pause with a freshly built request.
                        retry = true;
                        await Task.Delay(1000);
                    }
                    #endregion
                }
            } while (retry);
            return result;
        }

        /// <summary>
        /// Uploads a stream in parts of up to BUFFERSIZE bytes, one request per part. Each response
        /// is awaited before the next chunk is read, so parts go out in order and the first failure
        /// stops the upload. Every part shares a session id and carries isfinal and part in the
        /// query; an unrecognised method name becomes POST.
        /// </summary>
        internal async Task FileUploadRequestAsync_OLD(string httpMethod, string path, Stream item, string fileName, ISaxUser saxUser = null, string version = "")
        {
            // A null or empty stream is refused before anything is sent, as is a blank file name
            // below.
            if (item == null || item.Length < 1) throw new Exception("Lo stream del file da inviare non può essere vuoto");
            if (string.IsNullOrWhiteSpace(fileName)) throw new Exception("Il nome del file da inviare non può essere vuoto");

            #region Impostazione HttpMethod

            HttpMethod myHttpMethod;
            switch (httpMethod.ToLower())
            {
                case "get": myHttpMethod = HttpMethod.Get; break;
                case "post": myHttpMethod = HttpMethod.Post; break;
                case "put": myHttpMethod = HttpMethod.Put; break;
                case "delete": myHttpMethod = HttpMethod.Delete; break;
                default: myHttpMethod = HttpMethod.Post; break;
            }
            #endregion

            DateTime myNow = DateTime.Now;
            // A new GUID plus the local date and time fields, concatenated without padding; the
            // same id goes out with every part of this upload.
            string mySessionID = Guid.NewGuid().ToString() + "_" +
                myNow.Year.ToString() + myNow.Month.ToString() + myNow.Day.ToString() + "_" +
                myNow.Hour.ToString() + myNow.Minute.ToString() + myNow.Second.ToString() + myNow.Millisecond.ToString();

            int part = 0;
            int bytesRead;
            // Rewinds so the whole stream is sent whatever its current position; the stream must
            // support seeking and Length.
            item.Position = 0;
            byte[] myBufferBytes = new byte[BUFFERSIZE];
            // Example: a stream of 2621440 bytes gives reads of 1048576, 1048576 and 524288 bytes,
            // i.e. parts 0, 1 and 2, with isfinal True only on part 2.
            while ((bytesRead = await item.ReadAsync(myBufferBytes, 0, BUFFERSIZE)) > 0)
            {
                // Copies into an exact-size array so that the last, shorter chunk carries no
                // leftover bytes from the shared buffer.
                byte[] myData = new byte[bytesRead];
                // Evaluated after the read has advanced Position, so it is true when this chunk
                // reached the end of the stream.
                bool isFinal = item.Position >= item.Length;
                Array.Copy(myBufferBytes, 0, myData, 0, bytesRead);

                // The query string is built only on the first part; later parts edit it in place.
                if (part == 0)
                {
                    // ## + parametri dispositivo e della sessione di invio
                    if (path.Contains("?")) { path += "&"; } else { path += "?"; };
                    path += "deviceguid=" + await SecureStorage.GetAsync(App.Consts.DEVICE_GUID) + "&devicename=" + DeviceInfo.Name + "&devicemodel=" + DeviceInfo.Model +
                        "&devicemanufacturer=" + DeviceInfo.Manufacturer + "&deviceidiom=" + DeviceInfo.Idiom.ToString() + "&devicetype=" + DeviceInfo.DeviceType.ToString() +
                        "&deviceplatform=" + DeviceInfo.Platform.ToString() + "&deviceversion=" + DeviceInfo.VersionString.ToString() +
                        "&sessionid=" + mySessionID + "&isfinal=" + isFinal.ToString() + "&part=" + part.ToString();
                }
                else
                {
                    // bool.ToString yields "True" or "False", so this literal matches the value
                    // written for earlier parts; once True is written it is not replaced again.
                    path = path.Replace("&isfinal=False", "&isfinal=" + isFinal.ToString());
                    // Swaps the previous part number for the current one, e.g. "&part=0" becomes
                    // "&part=1".
                    path = path.Replace("&part=" + (part - 1).ToString(), "&part=" + part.ToString());
                }
                // Incremented after the query is updated, so on the next iteration part - 1 is the
                // number just sent.
                part++;

                var myURI = new Uri(path);
                using (var myRequest = new HttpRequestMessage(myHttpMethod, myURI))
                {
                    myRequest.Headers.Accept.Clear();
                    myRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    myRequest.Headers.Add("IAm", "App");

                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        myRequest.Headers.Add("Accept-Version", version);
                    }

                    // ## aggiunge l'autenticazione base se presente
                    if (saxUser == null)
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", "ClientApp",
                          BitConverter.ToString(Crypto.SHA1(Encoding.UTF8.GetBytes("ClientApp" + DateTime.Now.ToString("yyyyMMdd") + "ClientApp"))).Replace("-", "")))));
                    }
                    else
                    {
                        myRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                          Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", saxUser.Username, saxUser.Password))));
                    }

                    if (myData == null || myData.Length < 1) throw new Exception("Nessun byte da inviare");

                    using (var myByteContent = new ByteArrayContent(myData))
                    {
                        myByteContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("multipart/form-data");
                        // The single form part is labelled with the file name without its
                        // extension as name, the full file name, and the chunk length as size.
                        myByteContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = Path.GetFileNameWithoutExtension(fileName),
                            FileName = fileName,
                            Size = myData.Length
                        };
                        using (var myContent = new MultipartFormDataContent())
                        {
                            // Each request carries one multipart form holding only this chunk.
                            myContent.Add(myByteContent);
                            myRequest.Content = myContent;

                            // ## verifica la connessione internet e quella al server
                            if (!CrossConnectivity.Current.IsConnected) throw new Exception("Connessione ad Internet assente");
                            // Connectivity is checked again for every part, so a connection lost
                            // during the upload ends it with an exception.
                            if (!await CrossConnectivity.Current.IsRemoteReachable(myURI, TimeSpan.FromSeconds(TIMEOUTPING)))
                            {
                                IsLANErrorEvaluate();
                            }

                            #region Invio della richiesta
                            using (HttpResponseMessage myResponse = await client.SendAsync(myRequest, HttpCompletionOption.ResponseContentRead, CancellationToken.None))
                            {
                                if (myResponse.IsSuccessStatusCode)
                                {
                                    // A success status is still checked for a TResultAndMsg
                                    // payload with Result false, which aborts the upload with its
                                    // Msg.
                                    var myResult = new TApplicationJSON();
                                    await myResult.DeserializeFrom(myResponse.Content);
                                    if (myResult.Clazz is TResultAndMsg myResultAndMsg && !myResultAndMsg.Result)
                                        throw new RESTException(myResultAndMsg.Msg);
                                }
                                else
                                {
                                    if (myResponse.StatusCode == HttpStatusCode.Unauthorized)
                                        throw new RESTException("Credenziali d'accesso errate. Riprovare");
                                    throw new Exception("Errore " + myResponse.StatusCode.ToString() + ": " + myResponse.ReasonPhrase);
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
        }
    }
}
