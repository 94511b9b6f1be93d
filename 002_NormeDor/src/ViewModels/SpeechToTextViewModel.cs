/*
 * Records dictated speech into RecText, optionally rewritten by the voice-command interpreter, and
 * posts it to the web API for the platform. Shell navigation supplies the credentials through the
 * saxuserusername and saxuserpassword query parameters. Start runs the platform ISpeechToText
 * recognizer. On iOS it shows an activity indicator and releases IsBusy early, so the stop command
 * can end the recording. SendTextCommand treats the call as successful only when the server echoes
 * back the stored user's name.
 */
using NormeDor.Models;
using NormeDor.Services;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using NormeDor.Services.Interfaces;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(Username), "saxuserusername")]
    [QueryProperty(nameof(Password), "saxuserpassword")]
    public class SpeechToTextViewModel : BaseViewModel
    {
        private string username = string.Empty;
        public string Username
        {
            get => username;
            set
            {
                // Query values arrive URL-escaped and are unescaped here. These setters do not
                // raise property-changed events.
                username = Uri.UnescapeDataString(value);
            }
        }
        private string password = string.Empty;
        public string Password
        {
            get => password;
            set
            {
                password = Uri.UnescapeDataString(value);
            }
        }
        private string recText = string.Empty;
        public string RecText
        {
            get => recText;
            set => SetProperty(ref recText, value);
        }
        private bool actIndicatorState = false;
        public bool ActIndicatorState
        {
            get => actIndicatorState;
            set => SetProperty(ref actIndicatorState, value);
        }
        private string sendInfoText = string.Empty;
        public string SendInfoText
        {
            get => sendInfoText;
            set => SetProperty(ref sendInfoText, value);
        }
        /// <summary>
        /// Holds the title, message and button text shown by InfoCommand; the constructor fills it
        /// with the code-dictation help text.
        /// </summary>
        private DisplayAlertInfos displayAlertInfo;
        public DisplayAlertInfos DisplayAlertInfo
        {
            get => displayAlertInfo;
            set => SetProperty(ref displayAlertInfo, value);
        }

        public ICommand StartSpeechRecCommand { get; private set; }
        public ICommand StopSpeechRecCommand { get; private set; }
        public ICommand SendTextCommand { get; private set; }
        public ICommand InfoCommand { get; private set; }
        public ICommand SettingsCommand { get; private set; }
        public SpeechToTextViewModel()
        {
            Title = "Dettatura Vocale";

            DisplayAlertInfo = new DisplayAlertInfos("Dettatura Codice", "Per inserire un codice dettare la parola \"codice\" seguita dal codice che sarà trasformato, nel programma Piattaforma Fennera, una volta premuto il pulsante \"Invia\" qui sotto.", "Ok");

            StartSpeechRecCommand = new Command(
                    async () => await ExecuteStartSpeechRecCommand());

            StopSpeechRecCommand = new Command(
                    async () => await ExecuteStopSpeechRecCommand());

            SendTextCommand = new Command(
                    async () => await ExecuteSendTextCommand());

            InfoCommand = new Command<DisplayAlertInfos>(
                    async (DisplayAlertInfos displayAlertInfos) => await ExecuteInfoCommand(displayAlertInfos));

            SettingsCommand = new Command(
                    async () => await ExecuteSettingsCommand());
        }

        /// <summary>
        /// Reads the stored settings on each start, so changes saved on the settings page apply to
        /// the next recording.
        /// </summary>
        private async Task ExecuteStartSpeechRecCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                SendInfoText = string.Empty;
                var mySettings = new Settings();
                await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings);
                // The false passed here is the task's state object, not a result; the task
                // completes only when the recognizer callback calls SetResult.
                var taskCompl = new TaskCompletionSource<Boolean>(false);
                ActIndicatorState = false;
                if (mySettings != null && mySettings.DettVocInterpreter)
                {
                    await Xamarin.Forms.DependencyService.Get<ISpeechToText>().SpeechRecognizerAsync((string text) =>
                    {
                        // Each recognized chunk is passed through the interpreter with the stored
                        // pairs and appended, so text builds up across recordings until it is
                        // sent.
                        RecText = RecText + DettVocInterpreter.DettVocInterpreterProcessing(text, mySettings.VoiceCommands);
                        taskCompl.SetResult(true);
                    });
                }
                else
                {
                    await Xamarin.Forms.DependencyService.Get<ISpeechToText>().SpeechRecognizerAsync((string text) =>
                    {
                        RecText = RecText + text;
                        taskCompl.SetResult(true);
                    });
                }

                // On iOS, IsBusy is released before waiting so ExecuteStopSpeechRecCommand can
                // pass its guard. The indicator stays on until the first result arrives, which is
                // awaited on a pool thread after a 500 ms delay.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    IsBusy = false;
                    ActIndicatorState = true;
                    await Task.Delay(500);
                    await Task.Run(() =>
                    {
                        taskCompl.Task.Wait();
                        ActIndicatorState = false;
                    });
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
        private async Task ExecuteStopSpeechRecCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Stopping does anything only on iOS and only while the indicator shows an active
                // recording.
                if (ActIndicatorState && Device.RuntimePlatform == Device.iOS)
                {
                    await Xamarin.Forms.DependencyService.Get<ISpeechToText>().StopRecording();
                    ActIndicatorState = false;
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
        /// Sends the text in a TPresenter that holds the time, the client name, the TVocText type
        /// and the Base64 UTF-8 user and text. The stored user supplies the payload name, while the
        /// request is authenticated with the Username and Password from the query.
        /// </summary>
        private async Task ExecuteSendTextCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (string.IsNullOrWhiteSpace(RecText))
                {
                    throw new Exception("Nessun testo da inviare alla piattaforma Fennera");
                }
                var saxUserOP = new SaxUserOP();
                await Xamarin.Forms.DependencyService.Get<IStore<ISaxUser>>().GetItemAsync(saxUserOP);
                var myItem = new TVocText(Convert.ToBase64String(Encoding.UTF8.GetBytes(saxUserOP.Username)), Convert.ToBase64String(Encoding.UTF8.GetBytes(recText)));
                var myTPresenter = new TPresenter(DateTime.Now,
                                                  NormeDor.Services.DeviceInfos.GetClientName(),
                                                  TVocText.TipoDato,
                                                  myItem);
                var myResult = await RESTClient.Instance.StringRequestAsync_OLD("post", Xamarin.Forms.Application.Current.Resources["url_webapi"].ToString() + "/normedor/vocaltext/", myTPresenter, new SaxUserOP(username, password), "");
                // A blank reply sets the status text and throws it, so the toast and the label
                // show the same message.
                if (string.IsNullOrWhiteSpace(myResult))
                {
                    SendInfoText = "Errore durante l'invio del testo. Riprovare.";
                    throw new Exception(sendInfoText);
                }
                // Success means the reply equals the payload user decoded back. For example, user
                // "abc" is sent as "YWJj", and a reply of "abc" clears RecText and stamps the send
                // time.
                if (myResult == Encoding.UTF8.GetString(Convert.FromBase64String(myItem.User)))
                {
                    RecText = string.Empty;
                    SendInfoText = "Testo inviato alle " + DateTime.Now.ToString("HH:mm");
                    Toast.ShortAlert("Invio riuscito");
                }
                else
                {
                    throw new Exception(myResult);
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
        /// Has no IsBusy guard, so the help can open while another command is running.
        /// </summary>
        private async Task ExecuteInfoCommand(DisplayAlertInfos displayAlertInfos)
        {
            try
            {
                await Shell.Current.DisplayAlert(displayAlertInfos.Title, displayAlertInfos.Message, displayAlertInfos.Cancel);
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
        }
        private async Task ExecuteSettingsCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Opens the page registered under the "settingsstt" route, where the interpreter
                // pairs are edited.
                await Shell.Current.GoToAsync("settingsstt");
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
    }
}
