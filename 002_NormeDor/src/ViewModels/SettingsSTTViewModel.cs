/*
 * Edits and stores the voice-dictation options: whether the dictation interpreter is on and the
 * list of symbol-to-wording pairs it uses. The constructor loads the stored Settings synchronously
 * into DettVocInterpreter and VoiceCommandsPair, always leaving at least one row. Add and delete
 * change only the in-memory list. SaveCommand validates the pairs, turns them into a dictionary,
 * writes the settings through the IStore<Settings> service and pops the page.
 */
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NormeDor.ViewModels
{
    public class SettingsSTTViewModel : BaseViewModel
    {
        private bool dettVocInterpreter;
        public bool DettVocInterpreter
        {
            get => dettVocInterpreter;
            set => SetProperty(ref dettVocInterpreter, value);
        }
        public ObservableCollection<PairVoiceCommand> VoiceCommandsPair { get; set; }


        public ICommand SaveCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand DeletePairCommand { get; }

        public SettingsSTTViewModel()
        {
            Title = "Impostazioni";

            var mySettings = new Settings();
            // The store call is handed mySettings and its return value is discarded; the values
            // read below come from that same object. Wait blocks the constructor until the read
            // finishes.
            Xamarin.Forms.DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings).Wait();
            if (mySettings != null)
            {
                DettVocInterpreter = mySettings.DettVocInterpreter;
            }
            if (mySettings != null && mySettings.VoiceCommands != null && mySettings.VoiceCommands.Count > 0)
            {
                VoiceCommandsPair = new ObservableCollection<PairVoiceCommand>();
                foreach (KeyValuePair<string, string> kp in mySettings.VoiceCommands)
                {
                    VoiceCommandsPair.Add(new PairVoiceCommand(kp.Key, kp.Value));
                }
            }
            else
            {
                // With no stored pairs, one blank row is added, so the editor always has a row to
                // fill in.
                VoiceCommandsPair = new ObservableCollection<PairVoiceCommand>();
                VoiceCommandsPair.Add(new PairVoiceCommand(string.Empty, string.Empty));
            }

            SaveCommand = new Command(async () =>
                    await ExecuteSaveCommand()
            );

            AddCommand = new Command(async () =>
                    await ExecuteAddCommand()
            );

            DeletePairCommand = new Command<object>(async (obj) =>
                    await ExecuteDeletePairCommand(obj)
            );
        }
        /// <summary>
        /// An empty list forces the interpreter off. With the interpreter on, every pair must have
        /// a non-blank key and value, and the keys must be unique.
        /// </summary>
        private async Task ExecuteSaveCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (VoiceCommandsPair == null || VoiceCommandsPair.Count < 1)
                {
                    DettVocInterpreter = false;
                }


                // Stays null while the interpreter is off, which leaves the stored VoiceCommands
                // as they were and changes only the flag.
                Dictionary<string, string> _voiceCommands = null;
                if (dettVocInterpreter)
                {
                    // Blank fields are checked before the dictionary is built, so a blank row
                    // reports the fill-in message, not a duplicate error.
                    foreach (PairVoiceCommand pvc in VoiceCommandsPair)
                    {
                        if (string.IsNullOrWhiteSpace(pvc.Key) || string.IsNullOrWhiteSpace(pvc.Value))
                        {
                            throw new Exception("Compilare tutti i campi");
                        }
                    }
                    _voiceCommands = new Dictionary<string, string>();
                    foreach (PairVoiceCommand pvc in VoiceCommandsPair)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated key; for example
                        // two rows with key "." reach the catch below and show the
                        // one-wording-per-symbol message.
                        _voiceCommands.Add(pvc.Key, pvc.Value);
                    }
                }


                var mySettings = new Settings();
                await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().GetItemAsync(mySettings);
                if (mySettings != null)
                {
                    mySettings.DettVocInterpreter = dettVocInterpreter;
                    if (_voiceCommands != null)
                    {
                        mySettings.VoiceCommands = _voiceCommands;
                    }
                    await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().UpdateItemAsync(mySettings);
                }
                else
                {
                    mySettings = new Settings();
                    mySettings.DettVocInterpreter = dettVocInterpreter;
                    if (_voiceCommands != null)
                    {
                        mySettings.VoiceCommands = _voiceCommands;
                    }
                    await Xamarin.Forms.DependencyService.Get<IStore<Settings>>().AddItemAsync(mySettings);
                }

                // The page is popped only after the store call succeeds, so on any error the user
                // stays on the page with the edits.
                await Shell.Current.Navigation.PopAsync();
                Toast.LongAlert("Impostazioni salvate.");
            }
            catch (ArgumentException)
            {
                Toast.ShortAlert("È possibile salvare solamente una sola dicitura per ogni simbolo");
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
        /// When the interpreter is off, adding turns it on, and if a blank row already exists, that
        /// row is reused instead of adding another. When it is on, a blank row blocks the add with
        /// a message.
        /// </summary>
        private async Task ExecuteAddCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (!dettVocInterpreter)
                {
                    DettVocInterpreter = true;
                    foreach (PairVoiceCommand pvc in VoiceCommandsPair)
                    {
                        if (string.IsNullOrWhiteSpace(pvc.Key) || string.IsNullOrWhiteSpace(pvc.Value))
                        {
                            // The return still runs the finally block, so IsBusy is cleared.
                            return;
                        }
                    }
                }
                else
                {
                    foreach (PairVoiceCommand pvc in VoiceCommandsPair)
                    {
                        if (string.IsNullOrWhiteSpace(pvc.Key) || string.IsNullOrWhiteSpace(pvc.Value))
                        {
                            throw new Exception("Compilare tutti i campi prima di aggiungerne di nuovi");
                        }
                    }
                }

                VoiceCommandsPair.Add(new PairVoiceCommand(string.Empty, string.Empty));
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
        /// Deletion works only while the interpreter is on. Removing an object that is not in the
        /// list changes nothing.
        /// </summary>
        private async Task ExecuteDeletePairCommand(object obj)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (dettVocInterpreter)
                {
                    if (!(obj is PairVoiceCommand))
                    {
                        throw new Exception("Selezionare un simbolo-dicitura");
                    }
                    VoiceCommandsPair.Remove(obj as PairVoiceCommand);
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
    }
}
