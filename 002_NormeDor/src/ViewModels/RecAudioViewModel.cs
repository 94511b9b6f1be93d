/*
 * Records audio through the platform IRecordAudio service, writes each finished recording to a
 * cache file for playback preview, and uploads the recorded stream to the web API with credentials
 * received as Shell query parameters. Start begins a recording. Stop fetches the recorded stream,
 * saves it to the temporary file, then runs the upload and the preview playback at the same time
 * and waits for both. When Stop or Resend fails after the stream was fetched, the stream stays in
 * recAudioStream, and that is what Resend uploads. Each command except Dispose returns at once if
 * IsBusy is set; Dispose waits for the flag to clear.
 */
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// Shell navigation fills Username and Password from these query keys, and their setters undo
    /// the URL escaping of the values.
    /// </summary>
    [QueryProperty("Username", "saxuserusername")]
    [QueryProperty("Password", "saxuserpassword")]
    class RecAudioViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed file name, so every Stop overwrites the same cache file and only the latest
        /// recording can be previewed.
        /// </summary>
        private readonly string TMPAUDIOFILENAME = "Anteprima Audio";
        /// <summary>
        /// Last recorded stream, kept between Stop and Resend; disposed when a new one replaces it,
        /// after a successful send, or by DisposeCommand.
        /// </summary>
        private Stream recAudioStream = null;
        /// <summary>
        /// Path returned by the recorder at start; only its file-name part is used as the uploaded
        /// file's name.
        /// </summary>
        private string recAudioFilename = string.Empty;
        private string tmpAudioFileName = string.Empty;
        private string username = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// Set by SendFileAsync on failure and cleared when a new recording or a resend starts.
        /// </summary>
        private bool hasError = false;
        private bool actIndicatorState = false;
        private bool recIndicatorState = false;
        private string actText = string.Empty;
        private bool isRecStartable = true;
        private bool videoViewIsVisible = false;
        private string infoPreviewText = string.Empty;
        private bool firstInfoIsVisible = true;

        public string Username
        {
            get { return username; }
            // Uri.UnescapeDataString throws on null, so the query value must be present whenever
            // this setter runs.
            set { username = Uri.UnescapeDataString(value); }
        }

        public string Password
        {
            get { return password; }
            set { password = Uri.UnescapeDataString(value); }
        }

        public bool HasError
        {
            get { return hasError; }
            set { SetProperty(ref hasError, value); }
        }

        public bool ActIndicatorState
        {
            get { return actIndicatorState; }
            set { SetProperty(ref actIndicatorState, value); }
        }

        public bool RecIndicatorState
        {
            get { return recIndicatorState; }
            set { SetProperty(ref recIndicatorState, value); }
        }

        public string ActText
        {
            get { return actText; }
            set { SetProperty(ref actText, value); }
        }

        public bool IsRecStartable
        {
            get { return isRecStartable; }
            set { SetProperty(ref isRecStartable, value); }
        }

        public bool VideoViewIsVisible
        {
            get { return videoViewIsVisible; }
            set { SetProperty(ref videoViewIsVisible, value); }
        }

        public string InfoPreviewText
        {
            get { return infoPreviewText; }
            set { SetProperty(ref infoPreviewText, value); }
        }

        public bool FirstInfoIsVisible
        {
            get { return firstInfoIsVisible; }
            set { SetProperty(ref firstInfoIsVisible, value); }
        }

        public ICommand StartRecAudioCommand { get; }
        public ICommand StopRecAudioCommand { get; }
        public ICommand AudioFileResendCommand { get; }
        public ICommand DisposeCommand { get; }

        public RecAudioViewModel()
        {
            Title = "Acquisizione Audio";
            // Built once per view model, so Stop, Dispose and the player all use the same preview
            // path.
            tmpAudioFileName = Path.Combine(FileSystem.CacheDirectory, TMPAUDIOFILENAME);

            StartRecAudioCommand = new Command(async () => await ExecuteStartRecAudioCommand());
            StopRecAudioCommand = new Command(async () => await ExecuteStopRecAudioCommand());
            AudioFileResendCommand = new Command(async () => await ExecuteAudioFileResendCommand());
            DisposeCommand = new Command(async () => await ExecuteDisposeCommand());
        }

        private async Task ExecuteDisposeCommand()
        {
            // Polls every 100 ms until any running command finishes instead of returning, so this
            // cleanup is not skipped while an upload or recording step is in progress.
            while (IsBusy)
                await Task.Delay(100);

            IsBusy = true;
            try
            {
                if (recAudioStream != null)
                {
                    recAudioStream.Dispose();
                    recAudioStream = null;
                }
                // Removes the preview file so a later view model starts without the previous
                // recording on disk.
                if (File.Exists(tmpAudioFileName))
                {
                    File.Delete(tmpAudioFileName);
                }
                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteStartRecAudioCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Stays disabled while recording; it is re-enabled only by the catch below or by
                // the end of Stop.
                IsRecStartable = false;
                try
                {
                    // Checks first and requests only if needed; a refusal throws, and the catch
                    // below shows the message as a toast.
                    PermissionStatus statusMicro = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                    if (statusMicro != PermissionStatus.Granted)
                    {
                        statusMicro = await Permissions.RequestAsync<Permissions.Microphone>();
                        if (statusMicro != PermissionStatus.Granted)
                            throw new Exception("È necessario concedere l'autorizzazione d'accesso al micronfono per poter utilizzare questa funzionalità");
                    }

                    // Starting a new recording discards any stream still waiting to be resent.
                    if (recAudioStream != null)
                    {
                        recAudioStream.Dispose();
                        recAudioStream = null;
                    }

                    HasError = false;
                    VideoViewIsVisible = false;
                    FirstInfoIsVisible = false;

                    RecIndicatorState = true;
                    ActText = "Registrazione audio in corso...";

                    // Runs the start call on the thread pool; an empty or whitespace path counts
                    // as failure.
                    recAudioFilename = await Task.Run(() =>
                    {
                        return DependencyService.Get<IRecordAudio>().StartRecordAudioAsync();
                    });
                    if (string.IsNullOrWhiteSpace(recAudioFilename))
                        throw new Exception("Errore sconosciuto. Riprovare");
                }
                catch (Exception ex)
                {
                    // Any failure puts the controls back so the user can try to start again.
                    RecIndicatorState = false;
                    IsRecStartable = true;
                    Toast.ShortAlert(ex.Message);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteStopRecAudioCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                try
                {
                    RecIndicatorState = false;
                    ActText = "Caricamento audio in corso...";
                    ActIndicatorState = true;

                    // Stops the recorder; a null stream means nothing was recorded and goes to the
                    // general catch below.
                    Stream myAudioRecordStream = await DependencyService.Get<IRecordAudio>().StopRecordAudioAsync();
                    if (myAudioRecordStream != null)
                    {
                        // The old stream is released only once a new one has arrived to replace
                        // it.
                        if (recAudioStream != null)
                        {
                            recAudioStream.Dispose();
                            recAudioStream = null;
                        }
                    }
                    else
                    {
                        ActText = "Non è stato possibile recuperare la registrazione audio a causa di un'errore";
                        throw new Exception("Errore");
                    }
                    recAudioStream = myAudioRecordStream;

                    // The existing file is deleted and a new one created, so no bytes from a
                    // longer earlier recording remain.
                    FileInfo myFileInfo = new FileInfo(tmpAudioFileName);
                    if (File.Exists(tmpAudioFileName))
                        File.Delete(tmpAudioFileName);
                    using (FileStream myFileStream = myFileInfo.Create())
                    {
                        // Rewinds so the whole recording is copied to the file.
                        recAudioStream.Position = 0;
                        await recAudioStream.CopyToAsync(myFileStream);

                        // Not awaited here, so the upload runs while playback starts.
                        var sendFileTask = SendFileAsync(recAudioStream);
                        VideoViewIsVisible = true;
                        var playVideo = Task.Run(async () =>
                        {
                            try
                            {
                                // Flushes the file to disk before the player opens it by path; the
                                // file stream stays open until WhenAll completes.
                                myFileStream.Position = 0;
                                await myFileStream.FlushAsync();

                                var player = MediaManager.CrossMediaManager.Current;
                                await player.Play(myFileInfo);

                                // This task runs on the thread pool, so the bound text is changed
                                // on the UI thread.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    InfoPreviewText = "Anteprima ultimo audio registrato";
                                });
                            }
                            catch (Exception ex)
                            {
                                // Wrapping playback errors in TaskException lets the outer catch
                                // tell a preview failure apart from an upload failure.
                                throw new TaskException(ex.Message);
                            }
                        });

                        // Awaiting WhenAll rethrows the first faulted task in array order: if both
                        // fail, the upload error wins and reaches the general catch; if only
                        // playback fails, the TaskException catch handles it.
                        await Task.WhenAll(new Task[] { sendFileTask, playVideo });
                        // Reached only when both the upload and playback succeed; on any failure
                        // the stream is kept for Resend.
                        if (recAudioStream != null)
                        {
                            recAudioStream.Dispose();
                            recAudioStream = null;
                        }
                    }
                }
                finally
                {
                    // Runs before the outer catch blocks, so the controls are restored on both
                    // success and failure.
                    ActIndicatorState = false;
                    IsRecStartable = true;
                }
            }
            catch (TaskException)
            {
                // Preview failure hides the player; the toast reads the field that the setter just
                // updated.
                VideoViewIsVisible = false;
                InfoPreviewText = "Anteprima audio non disponibile";
                Toast.ShortAlert(infoPreviewText);
            }
            catch (System.Exception ex)
            {
                // Clears the status line, including any error text set above, and shows the
                // exception message instead.
                ActText = string.Empty;
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteAudioFileResendCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                IsRecStartable = false;

                HasError = false;
                try
                {
                    // There is nothing to resend before any recording or after a send succeeded,
                    // since the stream is disposed then.
                    if (recAudioStream == null)
                        throw new Exception("Nessun contenuto da reinviare");

                    RecIndicatorState = false;
                    ActText = "Caricamento audio in corso...";
                    ActIndicatorState = true;
                    try
                    {
                        // Awaits the upload so the stream is disposed only on success; a failure
                        // goes to the catch below and keeps it for another attempt.
                        await SendFileAsync(recAudioStream);
                        if (recAudioStream != null)
                        {
                            recAudioStream.Dispose();
                            recAudioStream = null;
                        }
                    }
                    finally
                    {
                        ActIndicatorState = false;
                    }
                }
                catch (Exception ex)
                {
                    ActText = string.Empty;
                    Toast.ShortAlert(ex.Message);
                }
                finally
                {
                    IsRecStartable = true;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Posts the stream to the upload endpoint under the url_webapi application resource, named
        /// after the recorded file and sent with the query-supplied credentials. UI changes go
        /// through MainThread so they run on the UI thread whichever thread the code resumes on
        /// after the await.
        /// </summary>
        private async Task SendFileAsync(Stream stream)
        {
            try
            {
                // A null stream throws, which the catch below turns into HasError before
                // rethrowing.
                if (stream != null)
                {
                    try
                    {
                        await RESTClient.Instance.FileUploadRequestAsync_OLD("post", string.Concat((Xamarin.Forms.Application.Current.Resources["url_webapi"]).ToString(), "/normedor/upload-file/?option=ck_NormeDor_SendAudio"), stream, Path.GetFileName(recAudioFilename), new SaxUserOP(username, password));
                    }
                    catch (NullReferenceException)
                    {
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The status shows the hour and minute of the send, for example 14:05.
                        this.ActText = string.Concat("Audio inviato alle ", DateTime.Now.ToString("HH:mm"));
                        Toast.ShortAlert("Invio riuscito");
                    });
                }
                else
                {
                    throw new Exception("Invio fallito");
                }
            }
            catch (Exception ex)
            {
                // Flags the error for the view and rethrows, so the calling command's catch shows
                // the toast.
                MainThread.BeginInvokeOnMainThread(() => this.HasError = true);
                throw ex;
            }
        }
    }
}
