/*
 * Collects a new patient's data, lets the user pick a birthplace from a list fetched from the web
 * API, asks the server for the fiscal code, and passes the patient to another Shell page as
 * serialized JSON. The birthplace download starts in the constructor. The first time the popup
 * opens, that same task is awaited, or restarted if it failed, and then dropped so later opens
 * skip the wait. Birthplaces is the filtered list bound to the popup, while birthplacesOriginal
 * keeps the full download that each search filters from. CheckFields is the validation shared by
 * fiscal code calculation and registration.
 */
using NormeDor.Models;
using NormeDor.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NormeDor.Services.Interfaces;

namespace NormeDor.ViewModels
{
    public class RegisterPazViewModel : BaseViewModel
    {
        /// <summary>
        /// Caption shown until a birthplace is chosen in ExecuteDoneCommand.
        /// </summary>
        private const string DEFAULT_BIRTHPLACE_CAPTION = "Seleziona";
        private string birthplaceCaption = DEFAULT_BIRTHPLACE_CAPTION;
        private bool popupBirthplacesIsOpen;
        /// <summary>
        /// Pending or finished download; set to null after a successful await so later popup opens
        /// do not wait on it again.
        /// </summary>
        private Task taskLoadBirthplaces;
        /// <summary>
        /// Full downloaded list, never filtered; searches always start from it, so narrowing then
        /// widening a search works.
        /// </summary>
        private Birthplace[] birthplacesOriginal;

        public string PreTriagePageName { get; private set;  } = string.Empty;
        public bool PopupBirthplacesIsOpen
        {
            get => popupBirthplacesIsOpen;
            set => SetProperty(ref popupBirthplacesIsOpen, value);
        }

        public string BirthplaceCaption
        {
            get => birthplaceCaption;
            set => SetProperty(ref birthplaceCaption, value);
        }

        public Patient NewPatient { get; set; }
        public Birthplace[] Birthplaces { get; private set; }

        public ICommand RegisterCommand { get; private set; }
        public ICommand LoadBirthplacesCommand { get; private set; }
        public ICommand ClosePopupBirthplacesCommand { get; private set; }
        public ICommand PerformSearchCommand { get; private set; }
        public ICommand DoneCommand { get; private set; }
        public ICommand CalculateFiscalCodeCommand { get; private set; }

        public RegisterPazViewModel(string preTriagePageName)
        {
            Title = "Registrati";
            PreTriagePageName = preTriagePageName;
            NewPatient = new Patient();

            // Runs on the thread pool; a failure stays stored in the task until
            // ExecuteLoadBirthplacesCommand awaits it.
            taskLoadBirthplaces = Task.Run(async () => { await LoadBirthplaces(); });

            // The command parameter is the Shell route to navigate to after validation.
            RegisterCommand = new Command<string>(async (string pageName) => await ExecuteRegisterCommand(pageName));
            LoadBirthplacesCommand = new Command(async () => await ExecuteLoadBirthplacesCommand());
            ClosePopupBirthplacesCommand = new Command(async () => await ExecuteClosePopupBirthplacesCommand());
            PerformSearchCommand = new Command<string>(async (string text) => await ExecutePerformSearchCommand(text));
            DoneCommand = new Command<Birthplace>(async (Birthplace birthplace) => await ExecuteDoneCommand(birthplace));
            CalculateFiscalCodeCommand = new Command(async () => await ExecuteCalculateFiscalCodeCommand());
        }

        private async Task LoadBirthplaces()
        {
            RESTClient webApiClient = RESTClient.Instance;
            // Expects a JSON object holding a Birthplaces array; any other shape throws with a
            // user-facing message.
            JObject clientJObj = await webApiClient.JsonRequestAsync<JObject>(
                                                        RESTClient.HTTPMETHOD.GET,
                                                        string.Concat((Xamarin.Forms.Application.Current.Resources["url_webapi"]).ToString(), "/clientapp/places/"),
                                                        objToSend: null, version: "1.0");

            if (!clientJObj.TryGetValue("Birthplaces", out JToken bplacesToken) || bplacesToken.Type != JTokenType.Array)
                throw new System.Exception("Impossibile recuperare i luoghi di nascita disponibili");

            // Birthplaces has an auto-property setter, so the change is announced by hand; when
            // started from the constructor, this runs on a background thread.
            Birthplaces = bplacesToken.ToObject<Birthplace[]>();
            OnPropertyChanged(nameof(Birthplaces));

            // Copies the references into a separate array, so reassigning Birthplaces during
            // searches leaves the master list intact.
            birthplacesOriginal = new Birthplace[Birthplaces.Length];
            Birthplaces.CopyTo(birthplacesOriginal, 0);
        }

        private async Task ExecuteRegisterCommand(string pageName)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Registration also requires the fiscal code, unlike the calculation command.
                CheckFields(true);

                // The JSON is escaped into a single patient query parameter, for example
                // page?patient=%7B%22...; the target page has to unescape and deserialize it.
                string serializedNewPatient = JsonConvert.SerializeObject(NewPatient);
                await Shell.Current.GoToAsync($"{pageName}?patient={Uri.EscapeDataString(serializedNewPatient)}");
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteLoadBirthplacesCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The popup opens before the wait, so it is visible while the download finishes.
                PopupBirthplacesIsOpen = true;
                if (taskLoadBirthplaces != null)
                {
                        // A failed download is retried; if the retry fails too, the exception goes
                        // to the catch and the faulted task is kept, so the next open retries
                        // again.
                        if (taskLoadBirthplaces.IsFaulted) taskLoadBirthplaces = LoadBirthplaces();
                        await taskLoadBirthplaces;
                        taskLoadBirthplaces = null;
                }
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteClosePopupBirthplacesCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                PopupBirthplacesIsOpen = false;
                await Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecutePerformSearchCommand(string text)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // An empty search restores the full list; if the download has not finished,
                // birthplacesOriginal is still null and the resulting exception is shown as a
                // toast.
                if(string.IsNullOrWhiteSpace(text))
                {
                    Birthplaces = new Birthplace[birthplacesOriginal.Length];
                    birthplacesOriginal.CopyTo(Birthplaces, 0);
                }
                else
                {
                    // Matching ignores case by lowering both sides. Exact name matches take
                    // priority: searching "ab" when one place is named "Ab" returns only that
                    // place, otherwise every place whose LuogoNascita, ProvinciaNascita or COMNAS
                    // contains "ab".
                    string searchText = text.ToLower();
                    if(birthplacesOriginal.Count(birthplace => birthplace.LuogoNascita.ToLower() == searchText) > 0)
                    {
                        Birthplaces = birthplacesOriginal.Where(birthplace => birthplace.LuogoNascita.ToLower() == searchText).ToArray();
                    }
                    else
                    {
                        Birthplaces = birthplacesOriginal.Where(birthplace => birthplace.LuogoNascita.ToLower().Contains(searchText) ||
                                                                              birthplace.ProvinciaNascita.ToLower().Contains(searchText) ||
                                                                              birthplace.COMNAS.ToLower().Contains(searchText)).ToArray();
                    }
                }
                // Announced by hand because Birthplaces has an auto-property setter.
                OnPropertyChanged(nameof(Birthplaces));

                await Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteDoneCommand(Birthplace birthplace)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Confirming without a selection keeps the popup open and shows a toast.
                if (birthplace == null)
                    throw new System.Exception("Seleziona un Luogo di Nascita");

                NewPatient.Birthplace = birthplace;
                // Caption joins name, COMNAS and province into one readable line for the form.
                BirthplaceCaption = NewPatient.Birthplace.LuogoNascita + " di " + NewPatient.Birthplace.COMNAS + " in provincia di " + NewPatient.Birthplace.ProvinciaNascita;
                PopupBirthplacesIsOpen = false;

                await Task.CompletedTask;
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ExecuteCalculateFiscalCodeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The fiscal code is not required here, since this command computes it.
                CheckFields();
                RESTClient webApiClient = RESTClient.Instance;
                // Birthdate.Value is present because CheckFields ran first. The date is sent as
                // dd/MM/yyyy, for example 5 March 1990 becomes 05/03/1990 and is escaped to
                // 05%2F03%2F1990. Sex is sent as its enum name and the birthplace as its CATNAS.
                JObject clientJObj = await webApiClient.JsonRequestAsync<JObject>(
                                                            RESTClient.HTTPMETHOD.GET,
                                                            string.Concat((Xamarin.Forms.Application.Current.Resources["url_webapi"]).ToString(),
                                                                          "/clientapp/fiscalcode/?name=", Uri.EscapeDataString(NewPatient.Name),
                                                                          "&surname=", Uri.EscapeDataString(NewPatient.Surname),
                                                                          "&birthdate=", Uri.EscapeDataString(NewPatient.Birthdate.Value.ToString("dd/MM/yyyy")),
                                                                          "&sex=", Uri.EscapeDataString(NewPatient.Sex.ToString()),
                                                                          "&birthplace=", Uri.EscapeDataString(NewPatient.Birthplace.CATNAS)),
                                                            objToSend: null, version: "1.0");

                // Only a string token is accepted; a missing key or any other type is reported as
                // an unreadable result.
                if (!clientJObj.TryGetValue("FiscalCode", out JToken fiscalCodeToken) ||
                    fiscalCodeToken.Type != JTokenType.String)
                    throw new System.Exception("Impossibile recuperare il risultato dal server");

                NewPatient.FiscalCode = fiscalCodeToken.ToString();
                // FiscalCode is set on the existing object, so the change to NewPatient is raised
                // to make bindings read it again.
                OnPropertyChanged(nameof(NewPatient));

                Toast.ShortAlert("Codice Fiscale correttamente calcolato");
            }
            catch (System.Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Throws on the first rule that fails, so the order of the checks decides which message
        /// the user sees.
        /// </summary>
        private void CheckFields(bool checkFiscalCode = false)
        {
            if (NewPatient == null)
                throw new System.Exception("Errore sconosciuto: Ricaricare la pagina.");

            if (string.IsNullOrWhiteSpace(NewPatient.Name))
                throw new System.Exception("Inserisci il tuo nome");

            if (string.IsNullOrWhiteSpace(NewPatient.Surname))
                throw new System.Exception("Inserisci il tuo cognome");

            // The birthdate must be strictly before today; today or any later day is rejected.
            if (!NewPatient.Birthdate.HasValue || DateTime.Compare(NewPatient.Birthdate.Value, DateTime.Today) >= 0)
                throw new System.Exception("Inserisci la tua data di nascita");

            if (NewPatient.Sex == Sex.Undefined)
                throw new System.Exception("Inserisci il tuo sesso");

            if (NewPatient.Birthplace == null)
                throw new System.Exception("Inserisci il tuo luogo di nascita");

            if (checkFiscalCode && string.IsNullOrWhiteSpace(NewPatient.FiscalCode))
                throw new System.Exception("Inserisci il tuo codice fiscale");
        }
    }
}
