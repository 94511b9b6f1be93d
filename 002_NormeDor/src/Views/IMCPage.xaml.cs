namespace NormeDor.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\IMCPage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IMCPage : ContentPage {

        public IMCPage() {
            InitializeComponent();
            // Both fields start empty, so BtnCalcola reports a missing value until the user types
            // or uses a stepper.
            this.txtAltezza.Text = string.Empty;
            this.txtPeso.Text = string.Empty;
        }

        #region TITOLO

        #region GESTIONE NAVIGAZIONE

        /// <summary>
        /// Evento che viene riscontrato se si clicca il tasto back del dispositivo
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed() {
            // Back always goes to the home route instead of popping the page.
            Shell.Current.GoToAsync("//home");
            // Returning true consumes the back press, so the default navigation does not also run.
            return true;
        }

        #endregion

        #region GESTIONE AREA O INSERIMENTO ALTEZZA E PESO

        /// <summary>
        /// Evento nel momento che si digita l'altezza e anche il peso
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private void TxtAltezzaPeso_TextChanged(object sender, TextChangedEventArgs e) {
            //converto object in un entry
            Entry entry = sender as Entry;

            //controllo se non è nullo e se il testo non è nullo o vuoto
            if (entry != null && !string.IsNullOrEmpty(entry.Text)) {
                //controllo se sono numeri
                int i = 0;
                // Only the characters '0' to '9' (codes 48–57) pass, so a decimal point, sign or
                // space clears the field. Only whole non-negative numbers get through.
                while (i < entry.Text.Length) {
                    int range_0 = 48;
                    int range_max = 57;
                    if (entry.Text[i] >= range_0 && entry.Text[i] <= range_max) {
                        i++;
                        continue;
                    } else {
                        // Clearing the text raises TextChanged again with empty text, which the
                        // IsNullOrEmpty guard ignores, so the loop does not repeat.
                        entry.Text = string.Empty;
                        // The message is shown by the platform IToast implementation registered
                        // with DependencyService.
                        DependencyService.Get<Services.Interfaces.IToast>().ShortAlert("Sono ammessi solo numeri");
                        return;
                    }
                }

                //converto il valore dell'entry in double
                if (double.TryParse(entry.Text, out double number)) {
                    //controllo se è l'entry altezza e se il valore è nei limiti dello stepper
                    if (entry.Equals(txtAltezza) && number > stepAltezza.Minimum && number < stepAltezza.Maximum) {
                        // Setting the stepper fires StepAltezza_ValueChanged, which binds the
                        // entry back to the stepper. The strict bounds mean a value exactly at
                        // Minimum or Maximum leaves the stepper unchanged.
                        stepAltezza.Value = number;
                    }

                    //controllo se è l'entry peso e se il valore è nei limiti dello stepper
                    else if (entry.Equals(txtPeso) && number > stepPeso.Minimum && number < stepPeso.Maximum) {
                        stepPeso.Value = number;
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Evento nel momento che l'entry dell'altezza e del peso viene ricercato il focus
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private void TxtAltezzaPeso_Focused(object sender, FocusEventArgs e) {
            //converto object in un entry
            Entry entry = sender as Entry;
            if (entry != null) {
                //se l'entry non è nulla e se il testo non è nullo o vuoto
                if (!string.IsNullOrEmpty(entry.Text)) {
                    //se ha un Binding con lo stepper altezza o lo stepper peso
                    if (entry.BindingContext == stepAltezza || entry.BindingContext == stepPeso) {
                        // While bound, Text follows the stepper's Value. The binding is dropped on
                        // focus so the user's typing is not replaced by the stepper value.
                        entry.RemoveBinding(Entry.TextProperty);
                        entry.BindingContext = null;
                    }

                    // The field is cleared on focus so the user types a fresh value. The empty
                    // text that follows is ignored by TextChanged.
                    entry.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Evento che gestisce l'entry di testo dopo che l'utente ha inserito il valore
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private void TxtAltezzaPeso_Completed(object sender, EventArgs e) {
            //converto object in un entry
            Entry entry = sender as Entry;
            //se l'entry non è nulla e se il testo non è nullo o vuoto
            if (entry != null && !string.IsNullOrEmpty(entry.Text)) {
                //se l'entry è uguale all'altezza
                if (entry.Equals(txtAltezza)) {
                    ControlloTxtAltezzaOnExit();
                } else if (entry.Equals(txtPeso)) {
                    ControlloTxtPesoOnExit();
                }
            }
        }

        #endregion

        #region CALCOLO DELL'IMC

        private void BtnCalcola_Clicked(object sender, EventArgs e) {
            //variabile di tipo double dell'altezza
            double altezza = 0;
            //variabile di tipo double del peso
            double peso = 0;
            //controllo se il campo altezza e il campo peso siano pieni
            if (string.IsNullOrEmpty(txtAltezza.Text)) {
                DependencyService.Get<Services.Interfaces.IToast>().ShortAlert("Valore dell'altezza mancante!");
                return;
            } else if (string.IsNullOrEmpty(txtPeso.Text)) {
                DependencyService.Get<Services.Interfaces.IToast>().ShortAlert("Valore del peso mancante!");
                return;
            } else {
                //trasformazione del testo in double
                if (!double.TryParse(txtAltezza.Text, out altezza)) {
                    // An unparsable value returns without a message and leaves the previous result
                    // on screen.
                    return;
                }

                //trasformazione del testo in double
                if (!double.TryParse(txtPeso.Text, out peso)) {
                    return;
                }
            }

            //svuoto i risultati
            risultatoIMC.Text = string.Empty;
            // Both labels are cleared before the new result, so a stale classification never sits
            // next to a new IMC.
            classificazioneIMC.Text = string.Empty;

            //conversione dell'altezza in metri per poterlo usare nel calcolo dell'IMC
            altezza = altezza / 100;

            //calcolo dell'IMC
            double IMC = Math.Round(peso / (altezza * altezza), 2);

            //assegnazione dell'IMC
            risultatoIMC.Text = "IMC: " + IMC.ToString("0.##");

            //assegnazione della classificazione IMC
            if (IMC > 40) {
                classificazioneIMC.Text = "Obesità di III classe (gravissima)";
                return;
            } else if (IMC <= 40 && IMC >= 35.01) {
                classificazioneIMC.Text = "Obesità di II classe (grave)";
                return;
            } else if (IMC <= 35 && IMC >= 30.01) {
                classificazioneIMC.Text = "Obesità di I classe (moderata)";
                return;
            } else if (IMC <= 30 && IMC >= 25.01) {
                classificazioneIMC.Text = "Sovrappeso";
                return;
            } else if (IMC <= 25 && IMC >= 18.51) {
                classificazioneIMC.Text = "Regolare";
                return;
            } else if (IMC <= 18.5 && IMC >= 17.51) {
                classificazioneIMC.Text = "Leggermente sottopeso";
                return;
            } else if (IMC <= 17.5 && IMC >= 16.01) {
                classificazioneIMC.Text = "Sottopeso";
                return;
            } else if (IMC < 16.01) {
                classificazioneIMC.Text = "Grave magrezza (inedia)";
                return;
            }
        }

        #endregion

        #region GESTIONE DEGLI STEPPER
        /// <summary>
        /// Evento che si attiva quando il valore dello stepper cambia
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private void StepAltezza_ValueChanged(object sender, ValueChangedEventArgs e) {
            //se l'entry dell'altezza non ha il Binding sullo stepper dell'altezza
            if (txtAltezza.BindingContext != stepAltezza) {
                //Conversione dell'altezza in double
                if (double.TryParse(txtAltezza.Text, out double number)) {
                    //Controllo il valore ha rispettato i requisiti
                    if (number >= stepAltezza.Minimum && number <= stepAltezza.Maximum) {
                        // While the entry was unbound, a valid in-range typed value replaces the
                        // stepper's value before rebinding, so the number the user typed is kept.
                        stepAltezza.Value = number;
                    }
                }

                // Once the context is set, the "Value" path resolves against the stepper and the
                // entry shows its number, e.g. "170".
                txtAltezza.SetBinding(Entry.TextProperty, new Binding("Value"));
                txtAltezza.BindingContext = stepAltezza;
            }
        }

        /// <summary>
        /// Evento che si attiva quando il valore dello stepper cambia
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private void StepPeso_ValueChanged(object sender, ValueChangedEventArgs e) {
            //se l'entry del peso non ha il Binding sullo stepper del peso
            if (txtPeso.BindingContext != stepPeso) {
                //Conversione del peso in double
                if (double.TryParse(txtPeso.Text, out double number)) {
                    //Controllo il valore ha rispettato i requisiti
                    if (number >= stepPeso.Minimum && number <= stepPeso.Maximum) {
                        stepPeso.Value = number;
                    }
                }

                txtPeso.SetBinding(Entry.TextProperty, new Binding("Value"));
                txtPeso.BindingContext = stepPeso;
            }
        }
        #endregion

        #region EventsHandler e funzioni di controllo

        /// <summary>
        /// Torna alla pagina precedente
        /// </summary>
        /// <param name="sender">Oggetto che ha mandato il segnale</param>
        /// <param name="e">Evento</param>
        private async void GoBackOnePage(object sender, EventArgs e) {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Funzione di controllo del inserimento della altezza
        /// </summary>
        private void ControlloTxtAltezzaOnExit() {
            //conversione dell'entry in double
            if (!string.IsNullOrEmpty(txtAltezza.Text)) {
                if (double.TryParse(txtAltezza.Text, out double number)) {
                    //controllo se il numero scritto è minore del minimo
                    if (number < stepAltezza.Minimum) {
                        // An out-of-range value is clamped to the stepper limit. The new text
                        // raises TextChanged again.
                        txtAltezza.Text = stepAltezza.Minimum.ToString();
                    }
                    //controllo se il numero scritto è maggiore del massimo
                    else if (number > stepAltezza.Maximum) {
                        txtAltezza.Text = stepAltezza.Maximum.ToString();
                    }
                    //il numero scritto è nei limiti
                    else {
                        stepAltezza.Value = number;
                    }
                }
            }
            //riduco gli spazzi all'inizio e gli spazzi in fondo del numero digitato
            txtAltezza.Text = txtAltezza.Text.Trim();
        }

        /// <summary>
        /// Funzione di controllo del inserimento del peso
        /// </summary>
        private void ControlloTxtPesoOnExit() {
            if (!string.IsNullOrEmpty(txtPeso.Text)) {
                //conversione dell'entry in double
                if (double.TryParse(txtPeso.Text, out double number)) {
                    //controllo se il numero scritto è minore del minimo
                    if (number < stepPeso.Minimum) {
                        txtPeso.Text = stepPeso.Minimum.ToString();
                    }
                    //controllo se il numero scritto è maggiore del massimo
                    else if (number > stepPeso.Maximum) {
                        txtPeso.Text = stepPeso.Maximum.ToString();
                    }
                    //il numero scritto è nei limiti
                    else {
                        stepPeso.Value = number;
                    }
                }
            }
            //riduco gli spazzi all'inizio e gli spazzi in fondo del numero digitato
            txtPeso.Text = txtPeso.Text.Trim();
        }

        #endregion

        /// <summary>
        /// Funzione che viene richiamato quando l'utente preme il tasto Home
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarItemHome_Clicked(object sender, EventArgs e) {
            //navigazione verso la Home
            Shell.Current.GoToAsync("//home");
        }

        #endregion
    }
}
