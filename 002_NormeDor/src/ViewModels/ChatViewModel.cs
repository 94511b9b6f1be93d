/*
 * Lets a user send a photo, video, voice recording or picked file as an attachment to a chat, and
 * open that chat in a web page, for either of two user types. Shell navigation fills the
 * credentials, user type and chat URI through query parameters. Each capture command stores its
 * item in a field and uploads it through SendFileAsync. The field is cleared only after a
 * successful upload, so a failed item stays pending for FileResendCommand. All commands share
 * IsBusy as a lock, and audio recording holds that lock from AudioCommand until StopAudioCommand.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.IO;
using NormeDor.Services;
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using System.Linq;
using Xamarin.Essentials;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// Shell sets these four properties from the named query parameters when it navigates to the
    /// page, and each setter URL-unescapes the value it receives.
    /// </summary>
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    [QueryProperty(nameof(UserType), "usertype")]
    [QueryProperty(nameof(URIChat), "urichat")]
    public class ChatViewModel : BaseViewModel
    {
        /// <summary>
        /// Stored unescaped and sent, with Password, to the login calls and as upload credentials.
        /// A null value makes Uri.UnescapeDataString throw.
        /// </summary>
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = Uri.UnescapeDataString(value);
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = Uri.UnescapeDataString(value);
            }
        }

        /// <summary>
        /// Write-only. It maps the unescaped parameter to one of the UserTypes constants, and any
        /// value that matches neither OP nor PAZ becomes NONE, which makes SendFileAsync skip the
        /// upload.
        /// </summary>
        public string UserType
        {
            set
            {
                string uT = Uri.UnescapeDataString(value);

                if (uT == UserTypes.OP)
                {
                    userType = UserTypes.OP;
                }
                else if (uT == UserTypes.PAZ)
                {
                    userType = UserTypes.PAZ;
                }
                else
                {
                    userType = UserTypes.NONE;
                }
            }
        }

        /// <summary>
        /// Holds the chat URI. ExecuteGoToWebCommand uses only its last path segment as the
        /// conversation ID.
        /// </summary>
        public string URIChat
        {
            get
            {
                return uriChat;
            }
            set
            {
                uriChat = Uri.UnescapeDataString(value);
            }
        }

        private string recAudioFilename = string.Empty;
        private string username = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// Holds this value until the usertype query parameter arrives. Login, upload endpoint,
        /// credential type and cookie clearing all branch on it.
        /// </summary>
        private string userType = "Paz";
        private string uriChat = string.Empty;
        private string actText = "Caricamento in corso";
        private string infoMediaSend = string.Empty;
        /// <summary>
        /// Pending items, one per media kind. Each is set before its upload and disposed and nulled
        /// only after the upload succeeds, so after a failure ExecuteFileResendCommand can still
        /// find it.
        /// </summary>
        private MediaFile mediaFilePhoto;
        private MediaFile mediaFileVideo;
        private Stream recAudioStream;
        private FileData fileData;
        private bool hasError;

        public string ActText
        {
            get
            {
                return actText;
            }
            set
            {
                SetProperty(ref actText, value);
            }
        }

        public string InfoMediaSend { get { return infoMediaSend; } set { SetProperty(ref infoMediaSend, value); } }

        public ICommand GoToWebCommand { get; }
        public ICommand PhotoCommand { get; private set; }
        public ICommand VideoCommand { get; private set; }
        public ICommand AudioCommand { get; private set; }
        public ICommand StopAudioCommand { get; private set; }
        public ICommand DocumentCommand { get; private set; }
        public ICommand FileCommand { get; private set; }
        public ICommand FileResendCommand { get; private set; }

        /// <summary>
        /// SendFileAsync sets this false at the start of each upload and true when the upload
        /// throws, so bindings can show the state of the latest attempt.
        /// </summary>
        public bool HasError
        {
            get { return hasError; }
            set { SetProperty(ref hasError, value); }
        }

        /// <summary>
        /// Each command wraps an async method in a lambda. Exceptions are handled inside those
        /// methods, because nothing awaits the command itself.
        /// </summary>
        public ChatViewModel()
        {
            Title = "Invio Allegati Chat";

            GoToWebCommand = new Command<string>(async (url) => await ExecuteGoToWebCommand(url));
            PhotoCommand = new Command(async () => await ExecutePhotoCommand());
            VideoCommand = new Command(async () => await ExecuteVideoCommand());
            AudioCommand = new Command(async () => await ExecuteAudioCommand());
            StopAudioCommand = new Command(async () => await ExecuteStopAudioCommand());
            DocumentCommand = new Command(async () => await ExecuteDocumentCommand());
            FileCommand = new Command(async () => await ExecuteFileCommand());
            FileResendCommand = new Command(async () => await ExecuteFileResendCommand());
        }

        /// <summary>
        /// Logs in again to get a fresh portal session, builds the portal URL around the url
        /// parameter, and navigates to the "web" route. On any failure it clears the portal cookies
        /// for the current user type and shows the error message.
        /// </summary>
        private async Task ExecuteGoToWebCommand(string url)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Caricamento in corso";

                //Effettuo un login per avviare la sessione dell'utente e aggiornare i dati della webview
                ISaxUser saxUser = userType == UserTypes.OP ? await Services.Login.ExecuteLogin<SaxUserOP>(Username, Password, false) : await Services.Login.ExecuteLogin<SaxUserPaz>(Username, Password, false);

                // Rewrites "/?" to "?" first, so the url argument is spliced in directly before
                // the query string of the configured portal address.
                string newURL = Application.Current.Resources["url_fennera_portal"].ToString().Replace("/?", "?");

                // Example: base "P?q=1" and url "/page?x=2" give "P/page?x=2&q=1". A base with no
                // "?" simply gets url appended. The later Replace calls fill in the session ID and
                // the conversation ID (the URIChat text after its last "/", or all of it if it has
                // none), but only where those exact empty markers appear.
                if (newURL.Contains("?"))
                {
                    newURL = newURL.Substring(0, newURL.IndexOf("?")) + url + "&" + newURL.Substring(newURL.IndexOf("?") + 1);
                }
                else
                {
                    newURL = newURL + url;
                }

                //Imposto la sessione corrente
                newURL = newURL.Replace("?idsessione=", "?idsessione=" + saxUser.GetPropertyValue<string>("PortalSessionID"));

                //Imposto l'ID della conversazione
                newURL = newURL.Replace("&idc=", "&idc=" + URIChat.Substring(URIChat.LastIndexOf("/") + 1));

                // The built URL is escaped so that its own "?" and "&" do not break the outer
                // route query.
                await Shell.Current.GoToAsync($"web?usertype={userType}&url={Uri.EscapeDataString(newURL)}");
            }
            catch (Exception ex)
            {
                //Cancello il cookie corrente per forzare il rinnovo della sessione
                if (userType == UserTypes.OP) CookieManagerPortalOP.Instance.ClearAllCookie();
                else CookieManagerPortalPaz.Instance.ClearAllCookie();

                //Comunico l'errore
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks the camera, takes one photo and uploads it. The inner catch shows errors, and the
        /// outer finally releases IsBusy even when the user cancels and the method returns early.
        /// </summary>
        private async Task ExecutePhotoCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Caricamento foto in corso";

                try
                {
                    if (!await CrossMedia.Current.Initialize())
                        throw new Exception("Impossibile avviare la fotocamera");

                    if (!CrossMedia.Current.IsCameraAvailable)
                        throw new Exception("Fotocamera non disponibile");

                    if (!CrossMedia.Current.IsTakePhotoSupported)
                        throw new Exception("Scatto non supportato dalla fotocamera");

                    MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                    // A cancelled capture returns null and leaves any earlier pending photo
                    // untouched. Only a real new photo replaces and disposes the old one.
                    if (mediaFile != null)
                    {
                        mediaFilePhoto?.Dispose();
                        mediaFilePhoto = null;
                    }
                    else
                    {
                        return;
                    }

                    mediaFilePhoto = mediaFile;

                    if (mediaFilePhoto != null)
                    {
                        InfoMediaSend = string.Empty;

                        // If the upload throws, the catch skips the lines below, so mediaFilePhoto
                        // stays set and the resend command can retry it.
                        await SendFileAsync(mediaFilePhoto.GetStream(), System.IO.Path.GetFileName(mediaFilePhoto.Path));

                        mediaFilePhoto?.Dispose();
                        mediaFilePhoto = null;
                        InfoMediaSend = "Ultimo contenuto inviato alle " + DateTime.Now.ToString("HH:mm");
                        Toast.ShortAlert("Invio riuscito");
                    }
                }
                catch (Exception ex)
                {
                    Toast.ShortAlert(ex.Message);
                }
               
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same steps as the photo command, using the video capture APIs and
        /// mediaFileVideo.
        /// </summary>
        private async Task ExecuteVideoCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Caricamento video in corso...";

                try
                {
                    if (!await CrossMedia.Current.Initialize())
                        throw new Exception("Impossibile avviare la fotocamera");

                    if (!CrossMedia.Current.IsCameraAvailable)
                        throw new Exception("Fotocamera non disponibile");

                    if (!CrossMedia.Current.IsTakeVideoSupported)
                        throw new Exception("Video non supportato della fotocamera");

                    MediaFile mediaFile = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions());

                    if (mediaFile != null)
                    {
                        mediaFileVideo?.Dispose();
                        mediaFileVideo = null;
                    }
                    else
                    {
                        return;
                    }

                    mediaFileVideo = mediaFile;

                    if (mediaFileVideo != null)
                    {
                        InfoMediaSend = string.Empty;

                        await SendFileAsync(mediaFileVideo.GetStream(), System.IO.Path.GetFileName(mediaFileVideo.Path));

                        mediaFileVideo?.Dispose();
                        mediaFileVideo = null;

                        InfoMediaSend = "Ultimo contenuto inviato alle " + DateTime.Now.ToString("HH:mm");
                        Toast.ShortAlert("Invio riuscito");

                    }


                }
                catch (Exception ex)
                {
                    Toast.ShortAlert(ex.Message);
                }
                
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts a recording. On success IsBusy is deliberately left true, which blocks every
        /// other command and lets only ExecuteStopAudioCommand (which requires IsBusy) finish the
        /// session.
        /// </summary>
        private async Task ExecuteAudioCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Premi qui per terminare";

                //Verifica Autorizzazione
                if (await Permissions.CheckStatusAsync<Permissions.Microphone>() != PermissionStatus.Granted)
                {
                    // Asks for microphone permission only when the current status is not Granted.
                    // A refusal ends with the message shown by the catch.
                    if (await Permissions.RequestAsync<Permissions.Microphone>() != PermissionStatus.Granted)
                    {
                        throw new Exception("È necessario concedere l'autorizzazione d'accesso al micronfono per poter utilizzare questa funzionalità");
                    }
                }

                // Starting a new recording discards any earlier audio that was never uploaded.
                recAudioStream?.Dispose();
                recAudioStream = null;

                //Avvio la registrazione audio
                recAudioFilename = await Task.Run(() => DependencyService.Get<IRecordAudio>().StartRecordAudioAsync());

                //Posso avviare la registrazione

                if (string.IsNullOrWhiteSpace(recAudioFilename))
                {
                    // An empty or whitespace file name from the platform recorder counts as a
                    // failed start.
                    throw new Exception("Errore sconosciuto. Riprovare");
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
                // IsBusy is reset only on failure, because after a successful start it must stay
                // true until the stop command runs.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs only while IsBusy is true, that is, while a recording started by
        /// ExecuteAudioCommand is in progress. It stops the recorder, uploads the stream under the
        /// recorded file's name, and releases IsBusy in finally.
        /// </summary>
        private async Task ExecuteStopAudioCommand()
        {
            if (!IsBusy)
                return;

            IsBusy = true;

            try
            {
                //Terminanomi la registrazione
                ActText = "Caricamento audio in corso...";

                Stream stoppedAudioStream = await DependencyService.Get<IRecordAudio>().StopRecordAudioAsync();
                

                if (stoppedAudioStream != null)
                {
                    if(recAudioStream != null)
                    {
                        recAudioStream.Dispose();
                        recAudioStream = null;
                    }
                }
                else
                {
                    // A null stream from the recorder is reported as an error, and finally then
                    // ends the recording session.
                    throw new Exception("Errore");
                }

                recAudioStream = stoppedAudioStream;
                // Rewinds the stream so the upload reads the recording from its first byte.
                recAudioStream.Position = 0;

                InfoMediaSend = string.Empty;

                // A failed upload leaves recAudioStream assigned, so it stays pending for resend.
                await SendFileAsync(recAudioStream, System.IO.Path.GetFileName(recAudioFilename));

                recAudioStream?.Dispose();
                recAudioStream = null;

                InfoMediaSend = "Ultimo contenuto inviato alle " + DateTime.Now.ToString("HH:mm");
                Toast.ShortAlert("Invio riuscito");
                
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteDocumentCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Acquisizione documento in corso...";

                Toast.ShortAlert("Funzionalità non disponibile");
                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Picks a file and uploads its in-memory bytes. A cancelled pick, or a file with no bytes,
        /// clears the status text and returns without changing any pending item.
        /// </summary>
        private async Task ExecuteFileCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Acquisizione file in corso...";

                FileData pickedFile = await CrossFilePicker.Current.PickFile();

                if (pickedFile == null || pickedFile.DataArray == null || pickedFile.DataArray.Length == 0)
                {
                    InfoMediaSend = string.Empty;
                    return;
                }

                if (fileData != null)
                {
                    fileData.Dispose();
                    fileData = null;
                }

                fileData = pickedFile;

                // The MemoryStream only wraps DataArray. If the upload fails, fileData keeps the
                // bytes and the resend command builds a new stream from them.
                using (MemoryStream fileStream = new MemoryStream(fileData.DataArray))
                {
                    ActText = "Caricamento file in corso...";

                    InfoMediaSend = string.Empty;

                    await SendFileAsync(fileStream, fileData.FileName);

                    fileData?.Dispose();
                    fileData = null;

                    InfoMediaSend = "Ultimo contenuto inviato alle " + DateTime.Now.ToString("HH:mm");
                    Toast.ShortAlert("Invio riuscito");
                }
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Logs in again and then re-uploads exactly one pending item, checked in the order photo,
        /// video, audio, file. It throws when nothing is pending. A successful send disposes and
        /// clears only that item, so any others stay pending for later calls.
        /// </summary>
        private async Task ExecuteFileResendCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ActText = "Caricamento in corso";

                //Effettuo un login per avviare la sessione dell'utente
                ISaxUser saxUser = userType == UserTypes.OP ? await Services.Login.ExecuteLogin<SaxUserOP>(Username, Password, false) : await Services.Login.ExecuteLogin<SaxUserPaz>(Username, Password, false);

                InfoMediaSend = string.Empty;

                if (mediaFilePhoto != null)
                {
                    await SendFileAsync(mediaFilePhoto.GetStream(), System.IO.Path.GetFileName(mediaFilePhoto.Path));
                    
                    mediaFilePhoto?.Dispose();
                    mediaFilePhoto = null;
                }
                else if (mediaFileVideo != null)
                {
                    await SendFileAsync(mediaFileVideo.GetStream(), System.IO.Path.GetFileName(mediaFileVideo.Path));

                    mediaFileVideo?.Dispose();
                    mediaFileVideo = null;
                }
                else if (recAudioStream != null)
                {
                    await SendFileAsync(recAudioStream, System.IO.Path.GetFileName(recAudioFilename));

                    recAudioStream?.Dispose();
                    recAudioStream = null;
                }
                else
                {
                    if (fileData != null)
                    {
                        using (MemoryStream fileStream = new MemoryStream(fileData.DataArray))
                        { 
                            await SendFileAsync(fileStream, fileData.FileName);

                            fileData?.Dispose();
                            fileData = null;
                        }
                    }
                    else throw new Exception("Nessun contenuto da inviare");
                }

                InfoMediaSend = "Ultimo contenuto inviato alle " + DateTime.Now.ToString("HH:mm");
                Toast.ShortAlert("Invio riuscito");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks the name and stream, then posts the stream to the upload endpoint for the current
        /// user type, passing newly built credentials. Any failure sets HasError and is rethrown so
        /// that the caller skips its cleanup and shows the message.
        /// </summary>
        private async Task SendFileAsync(Stream stream, string fileName)
        {
            try
            {
                HasError = false;

                if (string.IsNullOrWhiteSpace(fileName))
                    throw new Exception("Invio fallito: nome file mancante");

                if (stream == null)
                    throw new Exception("Invio fallito");

                // When userType is NONE, neither branch runs and the method returns normally
                // without uploading anything.
                if (userType == UserTypes.OP)
                {
                    await RESTClient.Instance.FileUploadRequestAsync_OLD("post", Application.Current.Resources["url_webapi"].ToString() + "/normedor/upload-file/?option=obj_NormeDor_ChatOp", stream, fileName, new SaxUserOP(username, password), string.Empty);
                }
                else if (userType == UserTypes.PAZ)
                {
                    await RESTClient.Instance.FileUploadRequestAsync_OLD("post", Application.Current.Resources["url_webapi"].ToString() + "/normedor/upload-file/?option=obj_NormeDor_ChatPaz", stream, fileName, new SaxUserPaz(username, password), string.Empty);
                }
            }
            catch (Exception ex)
            {
                HasError = true;
                throw ex;
            }
        }
    }
}
