/*
 * Backs a contact page: three bound text fields make up an email to a recipient configured in the
 * app resources, a command opens the phone dialer, and another returns to the home route. The
 * commands share IsBusy so that only one runs at a time, and each shows its error as a toast.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class ContactViewModel : BaseViewModel
    {
        private string nome = string.Empty;
        public string Nome
        {
            get
            {
                return nome;
            }
            set
            {
                SetProperty(ref nome, value);
            }
        }

        private string oggetto = string.Empty;
        public string Oggetto
        {
            get
            {
                return oggetto;
            }
            set
            {
                SetProperty(ref oggetto, value);
            }
        }

        private string messaggio = string.Empty;
        public string Messaggio
        {
            get
            {
                return messaggio;
            }
            set
            {
                SetProperty(ref messaggio, value);
            }
        }

        private string telNumber = string.Empty;
        public string TelNumber
        {
            get
            {
                return telNumber;
            }
            set
            {
                SetProperty(ref telNumber, value);
            }
        }

        public ICommand SendEmailCommand { get; }
        public ICommand TelCommand { get; }
        public ICommand GoToHomeCommand { get; }

        /// <summary>
        /// TelNumber is read once from the app resources at construction. The dial command uses the
        /// number passed as its parameter, not this property.
        /// </summary>
        public ContactViewModel()
        {
            Title = "Contattaci";
            TelNumber = Application.Current.Resources["tel_number"].ToString();

            SendEmailCommand = new Command(async () => await ExecuteSendEmailCommand());
            TelCommand = new Command<string>(async (telNumber) => await ExecuteTelCommand(telNumber));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
        }

        /// <summary>
        /// Requires all three fields to be non-empty, opens the platform email composer, and clears
        /// the fields only when composing raised no exception. The missing-fields error and the
        /// unsupported-device error both end as a toast.
        /// </summary>
        private async Task ExecuteSendEmailCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!string.IsNullOrEmpty(Nome) && !string.IsNullOrEmpty(Oggetto) && !string.IsNullOrEmpty(Messaggio))
                {
                    try
                    {
                        // Example body: Messaggio "Hi" and Nome "Ann" give "Hi", two line breaks,
                        // then the fixed signature line ending in "Ann.".
                        var message = new EmailMessage
                        {
                            Subject = Oggetto,
                            Body = Messaggio + Environment.NewLine + Environment.NewLine + "Inviato dall'app di " + Nome + ".",
                            To = new List<string> { Application.Current.Resources["email_recipient"].ToString() }
                        };
                        await Email.ComposeAsync(message);

                    }
                    catch (FeatureNotSupportedException)
                    {
                        throw new Exception("Servizio Email non supportato su questo dispositivo");
                    }
                    Nome = string.Empty;
                    Oggetto = string.Empty;
                    Messaggio = string.Empty;
                }
                else
                {
                    throw new Exception("Compilare tutti i campi");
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
        /// The parameter hides the field of the same name. Null input and unsupported dialers are
        /// turned into readable messages, which the outer catch shows.
        /// </summary>
        private async Task ExecuteTelCommand(string telNumber)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                try
                {

                    PhoneDialer.Open(telNumber);

                }
                catch (ArgumentNullException)
                {
                    throw new Exception("Il numero non può essere vuoto");
                }
                catch (FeatureNotSupportedException)
                {
                    throw new Exception("Il Dialer di questo dispositivo non è supportato");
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

        /// <summary>
        /// The "//" prefix makes this an absolute Shell route, so navigation replaces the current
        /// stack instead of pushing onto it.
        /// </summary>
        private async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await Shell.Current.GoToAsync("//home");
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
