/*
 * Drives a patient entry screen. GoToPageCommand decodes a prefixed page name to open the patient
 * login popup, the booking-code popup, the registration page or a plain route. The popups keep
 * their target in UrlRedirect. LoginCommand or CodPrenotCommand later receive a target URL, check
 * the patient credentials or the booking code, and navigate there with the result in the query
 * string. Another command reopens today's stored COVID-19 pre-triage QR code through a page
 * factory given to the constructor. All commands except the help toggle share IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using NormeDor.Models;
using NormeDor.Services;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class SelectLoginViewModel : BaseViewModel
    {
        private string username = String.Empty;
        private string password = String.Empty;
        /// <summary>
        /// Target route that ExecuteGoToPageCommand takes from a "login*" or "prenot*" page name.
        /// </summary>
        private string urlRedirect = String.Empty;
        private bool isLogin = false;
        private bool isCodPrenot = false;
        private bool isShowHelpCodPrenot = false;
        /// <summary>
        /// Booking code typed by the user. It must parse as an int before it is sent, and it is
        /// cleared only after a valid lookup.
        /// </summary>
        private string codPrenot;

        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public string UrlRedirect
        {
            get => urlRedirect;
            set => SetProperty(ref urlRedirect, value);
        }

        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }

        public bool IsCodPrenot
        {
            get => isCodPrenot;
            set => SetProperty(ref isCodPrenot, value);
        }

        public bool IsShowHelpCodPrenot
        {
            get => isShowHelpCodPrenot;
            set => SetProperty(ref isShowHelpCodPrenot, value);
        }

        public string CodPrenot
        {
            get => codPrenot;
            set => SetProperty(ref codPrenot, value);
        }

        public ICommand LoginCommand { get; private set; }
        public ICommand LoginCloseCommand { get; private set; }
        public ICommand CodPrenotCommand { get; private set; }
        public ICommand CodPrenotCloseCommand { get; private set; }
        public ICommand CodPrenotHelpCommand { get; private set; }
        public ICommand GoToPageCommand { get; private set; }
        public ICommand CheckValidityExistentPreTriageCOVID19Command { get; private set; }

        /// <summary>
        /// registerPazPage is the route opened for "register*" names. callbackOpenQrCodeTotem
        /// builds the page for a stored QR code from its data and a flag, and this class always
        /// passes true for the flag.
        /// </summary>
        public SelectLoginViewModel(string registerPazPage, 
            Func<string, bool, Page> callbackOpenQrCodeTotem)
        {
            Title = "";

            LoginCommand = new Command<string>(async (urlPage) => await ExecutePopupCommand(PopupTypes.LOGIN, urlPage));
            LoginCloseCommand = new Command(async () => await ExecutePopupCloseCommand(PopupTypes.LOGIN));

            CodPrenotCommand = new Command<string>(async (urlPage) => await ExecutePopupCommand(PopupTypes.CODPRENOT, urlPage));
            CodPrenotCloseCommand = new Command(async () => await ExecutePopupCloseCommand(PopupTypes.CODPRENOT));
            // Plain toggle with no IsBusy guard, so it works while a popup command is running.
            CodPrenotHelpCommand = new Command(() => IsShowHelpCodPrenot = !IsShowHelpCodPrenot);

            GoToPageCommand = new Command<string>(async (pageName) => await ExecuteGoToPageCommand(pageName, registerPazPage));

            CheckValidityExistentPreTriageCOVID19Command = new Command(async () => await ExecuteCheckValidityExistentPreTriageCOVID19Command(callbackOpenQrCodeTotem));
        }

        enum PopupTypes
        {
            LOGIN,
            CODPRENOT
        }

        /// <summary>
        /// Handles the confirm action of either popup, and both branches clear Password in the
        /// finally. A RESTException from anywhere in the try gets the "Codice Prenotazione: "
        /// prefix, because that catch comes before the general one.
        /// </summary>
        async Task ExecutePopupCommand(PopupTypes popupTypes, string urlPage)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {

                switch (popupTypes)
                {
                    case PopupTypes.LOGIN:
                        SaxUserPaz saxUserPaz;

                        // The as-cast turns any other result into null. In that case nothing
                        // happens and the login popup stays open.
                        saxUserPaz = (await Services.Login.ExecuteLogin<SaxUserPaz>(username, password)) as SaxUserPaz;
                        if (saxUserPaz is SaxUserPaz)
                        {
                            IsLogin = false;
                            // The whole patient object goes as escaped JSON in the saxuserpaz
                            // query parameter.
                            await Shell.Current.GoToAsync(urlPage + "?saxuserpaz=" + Uri.EscapeDataString(JsonConvert.SerializeObject(saxUserPaz)));
                            Toast.ShortAlert("Login Paziente Effettuato");
                        }
                        break;
                    case PopupTypes.CODPRENOT:
                        int codPrenotation;
                        // Non-numeric or out-of-range input, including null or empty, fails
                        // TryParse and shows the message below.
                        if (!int.TryParse(codPrenot, out codPrenotation))
                            throw new Exception("Codice Prenotazione non valido: deve essere un codice numerico.");

                        // Sends a GET to the "url_webapi" resource plus the richesami path and
                        // reads the response as a dictionary keyed by string.
                        Dictionary<string, object> Response = await Services.RESTClient.Instance.JsonRequestAsync<Dictionary<string, object>>(Services.RESTClient.HTTPMETHOD.GET, Application.Current.Resources["url_webapi"].ToString() + "/saxservices/api/richesami?codprenot=" + Uri.EscapeDataString(codPrenotation.ToString()));
                        // A missing key throws KeyNotFoundException and a non-string value gives
                        // null; both end as toasts.
                        string idRichEsami = Response["IDRichEsami"] as string;

                        if (String.IsNullOrWhiteSpace(idRichEsami))
                            throw new Exception("Errore durante la convalida del codice di prenotazione. Riprovare.");

                        CodPrenot = String.Empty;
                        IsCodPrenot = false;
                        await Shell.Current.GoToAsync(urlPage + "?codprenot=" + Uri.EscapeDataString(idRichEsami));
                        Toast.ShortAlert("Codice di Prenotazione Valido");
                        break;
                }
            }
            catch(RESTException ex)
            {
                Toast.ShortAlert("Codice Prenotazione: " + ex.Message);
            }
            catch (Exception ex)
            {
                Toast.ShortAlert(ex.Message);
            }
            finally
            {
                Password = String.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes the chosen popup without touching the credentials or the booking code.
        /// </summary>
        async Task ExecutePopupCloseCommand(PopupTypes popupTypes)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                switch (popupTypes)
                {
                    case PopupTypes.LOGIN:
                        IsLogin = false;
                        break;
                    case PopupTypes.CODPRENOT:
                        IsCodPrenot = false;
                        break;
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

        async Task ExecuteGoToPageCommand(string pageName, string registerPazPage)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // "login*target" opens the login popup with UrlRedirect "target", "prenot*target"
                // opens the booking popup, and any "register*" name goes to registerPazPage.
                // Replace strips every occurrence of the marker, not only the prefix. A null
                // pageName throws and shows the error toast.
                if (pageName.StartsWith("login*"))
                {                    
                    IsLogin = true;
                    UrlRedirect = pageName.Replace("login*", "");
                }
                else if (pageName.StartsWith("prenot*"))
                {
                    IsCodPrenot = true;
                    UrlRedirect = pageName.Replace("prenot*", "");
                }
                else if (pageName.StartsWith("register*"))
                    await Shell.Current.GoToAsync(registerPazPage);
                else
                    await Shell.Current.GoToAsync(pageName);
            }
            catch (Exception ex)
            {
                Toast.ShortAlert("Errore: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the stored QRCode into a new instance through the registered IStore, and an
        /// invalid code does nothing. A valid code whose CreationDateTime differs from
        /// DateTime.Today is removed after an alert. A code equal to today sends Shell back one
        /// level and then pushes the page built from QRData.
        /// </summary>
        async Task ExecuteCheckValidityExistentPreTriageCOVID19Command(Func<string, bool, Page> callbackOpen)
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                QRCode qRCode = new QRCode();
                await DependencyService.Get<Services.Interfaces.IStore<QRCode>>().GetItemAsync(qRCode);

                if (qRCode.IsValid())
                {
                    if (DateTime.Compare(qRCode.CreationDateTime, DateTime.Today) != 0)
                    {
                        await Shell.Current.DisplayAlert("Avviso", "Non è stato trovato nessun Pre Triage COVID19 compilato nella giornata odierna, pertanto si è invitati a compilarne uno nuovo.", "Prosegui");
                        await DependencyService.Get<Services.Interfaces.IStore<QRCode>>().RemoveItemAsync(qRCode);
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("..");
                        await Shell.Current.Navigation.PushAsync(callbackOpen(qRCode.QRData, true));
                    }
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
    }
}
