/*
 * Backs a video call page. Shell query parameters supply the room and user values, and the
 * constructor builds the commands, requests camera and microphone permission at once and hooks the
 * shared Agora service. The commands then start, end and control the session. Every command sets
 * IsBusy while it runs; most return at once if another command is running, while ending a session
 * waits for the others to finish. IsEnded tracks whether a session is active and keeps EndSession
 * from running twice.
 */
using NormeDor.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Agora.Full.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    /// <summary>
    /// Each query value arrives URL-escaped and is unescaped in its setter before being stored.
    /// </summary>
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    [QueryProperty(nameof(Room), "room")]
    class VideoChatViewModel : BaseViewModel
    {
        #region binded vars
        private string username = string.Empty;
        public string Username
        {
            get => username;
            set => username = System.Uri.UnescapeDataString(value);
        }

        private string password = string.Empty;
        public string Password
        {
            get => password;
            set => password = System.Uri.UnescapeDataString(value);
        }

        private string room = string.Empty;
        public string Room
        {
            get => room;
            set => room = System.Uri.UnescapeDataString(value);
        }

        /// <summary>
        /// Starts true, so ending before any start does nothing.
        /// </summary>
        private bool isEnded = true;
        public bool IsEnded { get => isEnded; set => SetProperty(ref isEnded, value); }

        private bool isCameraSwitched = false;
        public bool IsCameraSwitched { get => isCameraSwitched; set => SetProperty(ref isCameraSwitched, value); }

        private bool isAudioMute = false;
        public bool IsAudioMute { get => isAudioMute; set => SetProperty(ref isAudioMute, value); }

        private bool isVideoMute = false;
        public bool IsVideoMute { get => isVideoMute; set => SetProperty(ref isVideoMute, value); }
        #endregion

        #region UI commands
        public ICommand RequestPermissionsCommand { get; private set; }
        public ICommand StartSessionCommand { get; private set; }

        public ICommand EndSessionCommand { get; private set; }

        public ICommand VideoTapCommand { get; private set; }

        public ICommand SwitchCameraCommand { get; private set; }

        public ICommand AudioMuteCommand { get; private set; }

        public ICommand VideoMuteCommand { get; private set; }
        #endregion

        #region class vars
        IAgoraService agoraService;
        #endregion

        #region class constructor
        public VideoChatViewModel()
        {
            Title = "Video Chat";

            RequestPermissionsCommand = new Command(async () => await ExecuteRequestPermissionsCommand());

            StartSessionCommand = new Command(async () => await ExecuteStartSessionCommand());

            EndSessionCommand = new Command<object>(async (object goBack) => await ExecuteEndSessionCommand(goBack));

            VideoTapCommand = new Command<AgoraVideoView>(async (AgoraVideoView view) => await ExecuteVideoTapCommand(view));

            SwitchCameraCommand = new Command(async () => await ExecuteSwitchCameraCommand());

            AudioMuteCommand = new Command(async () => await ExecuteAudioMuteCommand());

            VideoMuteCommand = new Command(async () => await ExecuteVideoMuteCommand());

            // The permission request starts here and sets IsBusy while its dialogs are open, so a
            // start command issued meanwhile returns without effect.
            if (RequestPermissionsCommand.CanExecute(null))
                RequestPermissionsCommand.Execute(null);

            if (agoraService == null)
            {
                agoraService = AgoraService.Current;

                agoraService.JoinChannelSuccess += (uint uid) =>
                 {
                 };
                agoraService.OnDisconnected += OnDisconnected;
                agoraService.OnNewStream += OnNewStream;
            }
        }

        private void OnNewStream(uint arg1, int arg2, int arg3)
        {
        }

        private void OnDisconnected(uint obj)
        {
        }
        #endregion

        #region on load
        async Task ExecuteRequestPermissionsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            { 
                // The camera is asked for first, and a denial throws before the microphone is
                // requested; either denial shows its message and navigates back one level.
                PermissionStatus permissionsCamera = await Permissions.RequestAsync<Permissions.Camera>();

                if (permissionsCamera != PermissionStatus.Granted)
                    throw new Exception("Per utilizzare la funzionalità è necessario consentire l'accesso alla fotocamera");

                PermissionStatus permissionsMicrophone = await Permissions.RequestAsync<Permissions.Microphone>();

                if (permissionsMicrophone != PermissionStatus.Granted)
                    throw new Exception("Per utilizzare la funzionalità è necessario consentire l'accesso al microfono");
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
                await Xamarin.Forms.Shell.Current.GoToAsync("..");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region another methods
        async Task ExecuteStartSessionCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Set before starting so that EndSession will stop this session; the catch
                // restores it if setup fails.
                IsEnded = false;

                // Without an Agora configuration in the preset options the session cannot start,
                // and the exception path shows a toast.
                var agoraConfig = ((App)App.Current).PreSets.Options.GetOption<AgoraConfig>(Options.Keyword.AGORA_CONFIG);

                if (agoraConfig == null)
                    throw new Exception("Funzionalità non disponibile");

                agoraService?.StartSession(Room, agoraConfig.AgoraAPI, agoraConfig.Token, VideoAgoraProfile.Hd_1280x720E_1, false, true);

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                IsEnded = true;
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteEndSessionCommand(object goBack)
        {
            // Polls every 100 ms instead of returning, so a tap on end during another command
            // still ends the session.
            while (IsBusy)
                await Task.Delay(100);

            IsBusy = true;

            try
            {
                if (!IsEnded)
                {
                    IsEnded = true;
                    agoraService.EndSession();

                    // A null argument or boolean true pops the page; false ends the session but
                    // stays on the page, and an argument of any other type also stays.
                    if (goBack == null || (goBack is bool && (bool)goBack))
                        await Xamarin.Forms.Shell.Current.Navigation.PopAsync();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteVideoTapCommand(AgoraVideoView view)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (view != null)
                {
                    // The mode steps up by one and wraps from 3 back to 1: 1 becomes 2, and 3
                    // becomes 4, which is replaced by 1. A starting value of 0 moves to 1 and
                    // never returns to 0.
                    int mode = (int)view.Mode;
                    ++mode;

                    view.Mode = (VideoDisplayMode)(mode < 4 ? mode : 1);
                }

                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteSwitchCameraCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The service call takes no value, so IsCameraSwitched matches the camera only
                // while every switch goes through this command.
                IsCameraSwitched = !IsCameraSwitched;

                agoraService.ToggleCamera();

                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteAudioMuteCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The new value is passed to the service, keeping the bound flag and the service's
                // mute state in step.
                IsAudioMute = !IsAudioMute;

                agoraService.SetAudioMute(IsAudioMute);

                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ExecuteVideoMuteCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Same pattern as audio: the flipped value is sent to the service.
                IsVideoMute = !IsVideoMute;

                agoraService.SetVideoMute(IsVideoMute);

                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
