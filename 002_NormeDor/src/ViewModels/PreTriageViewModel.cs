/*
 * Runs a COVID-19 pre-triage questionnaire shown in a CarouselView. The form is fetched at
 * construction, and Shell query parameters identify whom the form is for. SetNextIsVisibleCommand
 * checks the current page's answers as the user moves through it. SaveCommand validates every
 * question, posts the answers together with that identity and pushes the page that callbackSave
 * builds from the returned QR data. Most commands share the IsBusy guard and drop calls that
 * arrive while another command runs; DisposeCommand waits for the guard instead, and
 * LinkInfoCommand ignores it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.Models;
using NormeDor.Services;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace NormeDor.ViewModels
{
    [QueryProperty(nameof(QueryPaz), QUERY_SAXUSERPAZ)]
    [QueryProperty(nameof(QueryCodPrenot), QUERY_CODPRENOT)]
    [QueryProperty(nameof(QueryNewPatient), QUERY_PATIENT)]
    public class PreTriageViewModel : BaseViewModel
    {
        /// <summary>
        /// Shown as the empty view when loading the form fails.
        /// </summary>
        private const string EMPTYVIEWTEXTERROR = "Qualcosa è andato storto. Niente da visualizzare.";

        /// <summary>
        /// Fallback text and link for the info dialog, used when the presets have no option value;
        /// INFO_DECRETOLEGGE2 is always appended to the message.
        /// </summary>
        private const string INFO_DECRETOLEGGE1 = "Ai sensi del D.L. 13 ottobre 2020, n. 126 l'ingresso nelle strutture sanitarie è subordinato alla compilazione di questo questionario.";
        private const string INFO_DECRETOLEGGE2 = "I dati che fornirai saranno trattati in accordo con il GDPR.";
        private const string LINK_DECRETOLEGGE = "https://www.gazzettaufficiale.it/eli/gu/2020/10/13/253/so/37/sg/pdf";

        private readonly TextToSpeech textToSpeech;
        /// <summary>
        /// Set only after a successful save and checked by Reset, so Reset has no effect before the
        /// form has been sent.
        /// </summary>
        private bool preTriageFinished = false;
        /// <summary>
        /// Identity part of the POST body. It is built by whichever query setter first yields a
        /// valid value, later query values are ignored once it is set, and Save refuses to post
        /// while it is null.
        /// </summary>
        private FormData formData = null;

        // Query
        public const string QUERY_SAXUSERPAZ = "saxuserpaz";
        public const string QUERY_CODPRENOT = "codprenot";
        public const string QUERY_PATIENT = "patient";

        /// <summary>
        /// Shell calls these setters with the raw query values, and each value is URL-unescaped
        /// first; a JSON "null" deserializes to null and leaves formData unset.
        /// </summary>
        public string QueryPaz
        {
            set
            {
                var qSaxUserPaz = JsonConvert.DeserializeObject<SaxUserPaz>(System.Uri.UnescapeDataString(value));
                if (qSaxUserPaz != null && formData == null)
                    formData = new FormDataSaxUser(qSaxUserPaz);
            }
        }

        public string QueryCodPrenot
        {
            set
            {
                // Non-numeric text makes int.Parse throw, and zero or negative codes are ignored.
                int qCodPrenot = int.Parse(System.Uri.UnescapeDataString(value));
                if (qCodPrenot > 0 && formData == null)
                    formData = new FormDataCodPrenot(qCodPrenot);
            }
        }

        public string QueryNewPatient
        {
            set
            {
                var qNewPatient = JsonConvert.DeserializeObject<Patient>(System.Uri.UnescapeDataString(value));
                if (qNewPatient != null && formData == null)
                    formData = new FormDataPatient(qNewPatient);
            }
        }

        private string emptyViewText = string.Empty;
        public string EmptyViewText
        {
            get => emptyViewText;
            set => SetProperty(ref emptyViewText, value);
        }

        private bool procedureCompleted = false;
        public bool ProcedureCompleted
        {
            get => procedureCompleted;
            set => SetProperty(ref procedureCompleted, value);
        }

        /// <summary>
        /// Works as a one-shot latch for speech: Speak sets it false and nothing in this class sets
        /// it back, so later speak requests are skipped unless another component resets it.
        /// </summary>
        public bool CanSpeak { get; set; } = true;

        private bool nextIsVisible = false;
        public bool NextIsVisible
        {
            get => nextIsVisible;
            set => SetProperty(ref nextIsVisible, value);
        }

        private bool isEnabledDetailQuestion = false;
        public bool IsEnabledDetailQuestion
        {
            get => isEnabledDetailQuestion;
            set => SetProperty(ref isEnabledDetailQuestion, value);
        }

        public FormData FormDataPreTriage { get; set; }
        public ICommand DisposeCommand { get; private set; }
        public ICommand LoadCommand { get; private set; }
        public ICommand ScrollToCommand { get; private set; }
        public ICommand SpeakQuestionAndAnswersCommand { get; private set; }
        public ICommand SetNextIsVisibleCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand LinkInfoCommand { get; private set; }


        /// <summary>
        /// carouselView is kept as object and cast at each use, so an argument that isn't a
        /// CarouselView makes scrolling do nothing; callbackSave turns the returned QR data into
        /// the page to push.
        /// </summary>
        public PreTriageViewModel(object carouselView, Func<string, bool, Page> callbackSave)
        {
            Title = "Pre Triage Covid19";
            textToSpeech = new TextToSpeech();
            DisposeCommand = new Command(async () => await ExecuteDisposeCommand());
            LoadCommand = new Command(async () =>
            {
                if (IsBusy)
                    return;
                IsBusy = true;

                try
                {
                    await ExecuteLoadCommand();
                }
                catch (Exception ex)
                {
                    Toast.ShortAlert(ex.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            });
            ScrollToCommand = new Command<int>(async (scrollToIndex) => await ExecuteScrollToCommand(carouselView, scrollToIndex));
            SpeakQuestionAndAnswersCommand = new Command<int>(async (position) => await ExecuteSpeakQuestionAndAnswersCommand(position));
            SetNextIsVisibleCommand = new Command<int>(async (position) => await ExecuteSetNextIsVisibleCommand(position));
            SaveCommand = new Command(async () => await ExecuteSaveCommand(callbackSave));
            ResetCommand = new Command(async () => await ExecuteResetCommand(carouselView));
            LinkInfoCommand = new Command(async () => await ExecuteLinkInfoCommand());

            // Both commands start here and return at their first await, so the constructor
            // finishes before the form or the info dialog is done. LoadCommand sets IsBusy first,
            // so guarded commands are dropped until the form arrives. LinkInfoCommand doesn't
            // check IsBusy and shows its dialog during the load.
            if (LoadCommand.CanExecute(null))
                LoadCommand.Execute(null);
            if (LinkInfoCommand.CanExecute(null))
                LinkInfoCommand.Execute(null);
        }

        private async Task ExecuteDisposeCommand()
        {
            // Polls every 100 ms instead of returning, so disposal isn't dropped just because
            // another command is running.
            while (IsBusy)
                await Task.Delay(100);
            IsBusy = true;
            try
            {
                textToSpeech?.Dispose();
                await Task.CompletedTask;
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

        private async Task ExecuteLoadCommand()
        {
            EmptyViewText = string.Empty;

            try
            {
                // FormDataPreTriage is an auto-property, so the change notification is raised by
                // hand for the bindings to pick up the new form.
                FormDataPreTriage = await RESTClient.Instance.JsonRequestAsync<FormData>(RESTClient.HTTPMETHOD.GET, ((string)Application.Current.Resources["url_webapi"]) + "/forms/api/pretriagecovid19/");
                OnPropertyChanged(nameof(FormDataPreTriage));
                IsEnabledDetailQuestion = false;

            }
            catch
            {
                EmptyViewText = EMPTYVIEWTEXTERROR;
                throw;

            }
        }

        private async Task ExecuteScrollToCommand(object carouselView, int scrollToIndex)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (carouselView is Xamarin.Forms.CarouselView cv)
                    cv.ScrollTo(scrollToIndex, -1, position: ScrollToPosition.MakeVisible, animate: true);

                await Task.CompletedTask;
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

        private async Task ExecuteSpeakQuestionAndAnswersCommand(int position)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (CanSpeak)
                {
                    CanSpeak = false;
                    // Speech starts without being awaited, so IsBusy is released while it
                    // continues; CanSpeak, not IsBusy, is what keeps requests from overlapping.
                    textToSpeech.SpeakQuestionAndAnswersAsync(FormDataPreTriage.Questions[position]);
                }

                await Task.CompletedTask;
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

        internal async Task ExecuteSetNextIsVisibleCommand(int position)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // Unlike the other commands this has no catch, so an invalid position or a missing
            // form escapes to the caller after finally clears IsBusy.
            try
            {
                bool _hasAnswer = false;

                // A null DetailQuestion makes the comparison null > 0, which is false, so
                // questions without detail answers take the simple branch.
                if (FormDataPreTriage.Questions[position].DetailQuestion?.Answers.Length > 0)
                {
                    var hasPositiveAnswer = false;

                    // A selected answer that opens the detail question counts only when some
                    // detail answer is also selected. A plain selected answer counts at once, but
                    // the loop goes on, so a later detail-opening answer can still enable the
                    // detail question. Example: answers Yes (opens the detail, selected) and No,
                    // with no detail answer selected, give IsEnabledDetailQuestion true and Next
                    // hidden.
                    foreach (Answer answer in FormDataPreTriage.Questions[position].Answers)
                    {
                        if (answer.HasDetailQuestion && answer.State)
                        {
                            hasPositiveAnswer = true;
                            foreach (Answer detailAnswer in FormDataPreTriage.Questions[position].DetailQuestion.Answers)
                            {
                                if (detailAnswer.State)
                                {
                                    _hasAnswer = true;
                                    break;
                                }
                            }
                            if (_hasAnswer)
                                break;
                        }
                        else if (answer.State)
                        {
                            _hasAnswer = true;
                        }
                    }

                    IsEnabledDetailQuestion = hasPositiveAnswer;
                }
                else
                {
                    foreach (Answer answer in FormDataPreTriage.Questions[position].Answers)
                    {
                        if (answer.State)
                        {
                            _hasAnswer = true;
                            break;
                        }
                    }
                }

                NextIsVisible = _hasAnswer;

                // On the last page, ProcedureCompleted is set false first so that the true
                // assignment is a change every time this runs.
                if (position == FormDataPreTriage.Questions.Count - 1)
                {
                    ProcedureCompleted = false;
                    ProcedureCompleted = true;
                }

                await Task.CompletedTask;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteSaveCommand(Func<string, bool, Page> callbackSave)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // A question passes when it has a selected plain answer, or a selected
                // detail-opening answer with at least one selected detail answer; a detail-opening
                // answer without one moves on to the next answer. The first question that fails
                // stops the save with a toast asking the user to answer everything.
                foreach (MasterDetailQuestion mdq in FormDataPreTriage.Questions)
                {
                    bool hasAnswer = false;
                    foreach (Answer ans in mdq.Answers)
                    {
                        if (ans.State)
                        {
                            if (ans.HasDetailQuestion)
                            {
                                foreach (Answer innAns in mdq.DetailQuestion.Answers)
                                {
                                    if (innAns.State)
                                    {
                                        hasAnswer = true;
                                        break;
                                    }
                                }
                                if (!hasAnswer)
                                    continue;
                                else
                                    break;
                            }
                            else
                            {
                                hasAnswer = true;
                                break;
                            }
                        }
                    }
                    if (!hasAnswer)
                        throw new Exception("Rispondere a tutte le domande prima di terminare");
                }

                string myQRData = string.Empty;
                if (formData != null)
                {
                    // The loaded questions, carrying the user's selections, are copied into the
                    // identity-specific form that becomes the POST body.
                    formData.Questions = FormDataPreTriage.Questions.ToList();
                    var rtn = await RESTClient.Instance.JsonRequestAsync<Dictionary<string, object>>(RESTClient.HTTPMETHOD.POST, ((string)Application.Current.Resources["url_webapi"]) + "/forms/api/pretriagecovid19/", formData);

                    // The response must contain QRData, and RefuseReason is read only when QRData
                    // is blank. A refusal is shown as a long toast and returns without navigating,
                    // with finally still clearing IsBusy.
                    if (rtn["QRData"] is string qrData)
                        myQRData = qrData;

                    if (string.IsNullOrWhiteSpace(myQRData) && rtn["RefuseReason"] is string refuseReason)
                    {
                        Toast.LongAlert(refuseReason);
                        return;
                    }

                }
                else
                    throw new Exception("Errore sconosciuto. Ricaricare la pagina.");

                if (string.IsNullOrWhiteSpace(myQRData))
                    throw new Exception("Errore sconosciuto. Ricaricare la pagina.");

                // Set before navigating, so Reset works when the user comes back, even if the push
                // throws.
                preTriageFinished = true;

                await Shell.Current.Navigation.PushAsync(callbackSave(myQRData, false));

                Toast.ShortAlert("Pre Triage Covid19 completato");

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

        private async Task ExecuteResetCommand(object carouselView)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                // Acts only after a successful save: it clears ProcedureCompleted and scrolls back
                // to the first question, and leaves the selected answers as they are.
                if (preTriageFinished)
                {
                    ProcedureCompleted = false;
                    preTriageFinished = false;

                    if (carouselView is Xamarin.Forms.CarouselView cv)
                        cv.ScrollTo(0, -1, position: ScrollToPosition.MakeVisible, animate: true);
                }
                await Task.CompletedTask;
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

        private async Task ExecuteLinkInfoCommand()
        {
            try
            {
                // Option values override the built-in text and link, and blank or missing values
                // fall back to the constants. Choosing "Scopri di più" opens the link; a malformed
                // link makes new Uri throw, and the message is shown as a toast.
                string msg = (Application.Current as App).PreSets.Options.GetOption<string>(Options.Keyword.PRE_TRIAGE_COVID19_INFODECRETOLEGGE_DESCR);
                string link = (Application.Current as App).PreSets.Options.GetOption<string>(Options.Keyword.PRE_TRIAGE_COVID19_INFODECRETOLEGGE_LINK);
                msg = string.IsNullOrWhiteSpace(msg) ? INFO_DECRETOLEGGE1 : msg;
                link = string.IsNullOrWhiteSpace(link) ? LINK_DECRETOLEGGE : link;
                if (await Shell.Current.DisplayAlert("Info", msg + Environment.NewLine + INFO_DECRETOLEGGE2, "Scopri di più", "Esci"))
                    await Xamarin.Essentials.Launcher.OpenAsync(new Uri(link));
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
        }
    }
}
