using NormeDor.Models;
using NormeDor.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    [QueryProperty(nameof(CameraMode), "cameramode")]
    public class CameraViewModel : BaseViewModel
    {
        private const string OPTION_PHOTO = "ck_NormeDor_SendPhoto";
        private const string OPTION_VIDEO = "ck_NormeDor_SendVideo";

        private MediaFile mediaFile = null;
        private bool mediaFileIsVideo = false;
        private string username = string.Empty;
        private string password = string.Empty;
        private string cameraMode = string.Empty;
        private bool hasError = false;
        private bool actIndicatorState = false;
        private string actText = string.Empty;
        private bool cameraPicEnable = true;
        private ImageSource pic = null;
        private bool videoViewIsVisible = false;
        private string infoPreviewText = string.Empty;

        public string Username
        {
            get { return username; }
            set { username = Uri.UnescapeDataString(value); }
        }

        public string Password
        {
            get { return password; }
            set { password = Uri.UnescapeDataString(value); }
        }

        public string CameraMode
        {
            get { return cameraMode; }
            set { cameraMode = Uri.UnescapeDataString(value); }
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

        public string ActText
        {
            get { return actText; }
            set { SetProperty(ref actText, value); }
        }

        public bool CameraPicEnable
        {
            get { return cameraPicEnable; }
            set { SetProperty(ref cameraPicEnable, value); }
        }

        public ImageSource Pic
        {
            get { return pic; }
            set { SetProperty(ref pic, value); }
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

        public ICommand CameraPicSendCommand { get; }
        public ICommand CameraVidSendCommand { get; }
        public ICommand CameraFileResendCommand { get; }
        public ICommand DisposeCommand { get; }

        public CameraViewModel()
        {
            CameraPicSendCommand = new Command(async () => await ExecuteCameraSendCommand(false));
            CameraVidSendCommand = new Command(async () => await ExecuteCameraSendCommand(true));
            CameraFileResendCommand = new Command(async () => await ExecuteCameraFileResendCommand());
            DisposeCommand = new Command(async () => await ExecuteDisposeCommand());
        }

        private async Task ExecuteDisposeCommand()
        {
            while (IsBusy)
                await Task.Delay(100);

            IsBusy = true;
            try
            {
                if (mediaFile != null)
                {
                    mediaFile.Dispose();
                    mediaFile = null;
                }
                if (VideoViewIsVisible)
                    await MediaManager.CrossMediaManager.Current.Stop();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteCameraSendCommand(bool isVideo)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                CameraPicEnable = false;
                try
                {
                    PermissionStatus statusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    if (statusCamera != PermissionStatus.Granted)
                    {
                        statusCamera = await Permissions.RequestAsync<Permissions.Camera>();
                        if (statusCamera != PermissionStatus.Granted)
                            throw new Exception("È necessario concedere l'autorizzazione d'accesso alla fotocamera per poter utilizzare questa funzionalità");
                    }

                    if (!await CrossMedia.Current.Initialize())
                        throw new Exception("Impossibile avviare la fotocamera");

                    if (!CrossMedia.Current.IsCameraAvailable)
                        throw new Exception("Fotocamera non disponibile");

                    if (isVideo && !CrossMedia.Current.IsTakeVideoSupported)
                        throw new Exception("Video non supportato della fotocamera");

                    if (!isVideo && !CrossMedia.Current.IsTakePhotoSupported)
                        throw new Exception("Scatto non supportato dalla fotocamera");

                    ActText = isVideo ? "Acquisizione video in corso..." : "Acquisizione foto in corso...";

                    MediaFile myMediaFile = isVideo
                        ? await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions())
                        : await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                    if (myMediaFile == null)
                    {
                        ActText = string.Empty;
                        return;
                    }

                    if (mediaFile != null)
                    {
                        mediaFile.Dispose();
                        mediaFile = null;
                    }
                    mediaFile = myMediaFile;
                    mediaFileIsVideo = isVideo;

                    HasError = false;
                    await ShowPreviewAsync();

                    ActText = isVideo ? "Caricamento video in corso..." : "Caricamento foto in corso...";
                    ActIndicatorState = true;

                    await SendFileAsync();
                }
                catch (Exception ex)
                {
                    ActText = string.Empty;
                    Toast.ShortAlert(ex.Message);
                }
                finally
                {
                    ActIndicatorState = false;
                    CameraPicEnable = true;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteCameraFileResendCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                CameraPicEnable = false;
                HasError = false;
                try
                {
                    if (mediaFile == null)
                        throw new Exception("Nessun contenuto da reinviare");

                    ActText = mediaFileIsVideo ? "Caricamento video in corso..." : "Caricamento foto in corso...";
                    ActIndicatorState = true;

                    await SendFileAsync();
                }
                catch (Exception ex)
                {
                    ActText = string.Empty;
                    Toast.ShortAlert(ex.Message);
                }
                finally
                {
                    ActIndicatorState = false;
                    CameraPicEnable = true;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ShowPreviewAsync()
        {
            if (mediaFileIsVideo)
            {
                Pic = null;
                VideoViewIsVisible = true;
                try
                {
                    await MediaManager.CrossMediaManager.Current.Play(new FileInfo(mediaFile.Path));
                    InfoPreviewText = "Anteprima ultimo video registrato";
                }
                catch (Exception)
                {
                    VideoViewIsVisible = false;
                    InfoPreviewText = "Anteprima video non disponibile";
                    Toast.ShortAlert(infoPreviewText);
                }
            }
            else
            {
                VideoViewIsVisible = false;
                Pic = ImageSource.FromFile(mediaFile.Path);
                InfoPreviewText = "Anteprima ultima foto scattata";
            }
        }

        private async Task SendFileAsync()
        {
            try
            {
                if (mediaFile == null)
                    throw new Exception("Invio fallito");

                string option = mediaFileIsVideo ? OPTION_VIDEO : OPTION_PHOTO;
                using (Stream stream = mediaFile.GetStream())
                {
                    await RESTClient.Instance.FileUploadRequestAsync_OLD("post",
                                  $"{Application.Current.Resources["url_webapi"]}/normedor/upload-file/?option={option}",
                                  stream, Path.GetFileName(mediaFile.Path),
                                  new SaxUserOP(username, password));
                }

                mediaFile.Dispose();
                mediaFile = null;

                ActText = string.Format(mediaFileIsVideo ? "Video inviato alle {0}" : "Foto inviata alle {0}", DateTime.Now.ToString("HH:mm"));
                Toast.ShortAlert("Invio riuscito");
            }
            catch (Exception)
            {
                HasError = true;
                throw;
            }
        }
    }
}
