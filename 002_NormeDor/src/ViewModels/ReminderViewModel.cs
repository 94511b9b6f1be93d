/*
 * Manages user reminders. Each saved reminder is stored through an IStore<Reminder> and scheduled
 * as a local notification whose id is derived from the reminder's ID. Deleting cancels the
 * notification with the same derived id and removes the store entry. After each load, save or
 * delete, Reminders is cleared and refilled from the store, and RemindersVisible follows whether
 * it holds any items. Date and time are picked separately and combined only when saving.
 */
using NormeDor.Models;
using NormeDor.Services;
using NormeDor.Services.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.LocalNotification;
using Xamarin.Essentials;

namespace NormeDor.ViewModels
{
    public class ReminderViewModel : BaseViewModel
    {
        private bool remindersVisible = false;
        /// <summary>
        /// Defaults to today and to the time of day when the view model is created.
        /// </summary>
        private DateTime newDate = DateTime.Today;
        private TimeSpan newTime = DateTime.Now.TimeOfDay;

        /// <summary>
        /// Resolved on every access; if no service is registered, each access creates a new
        /// StoreReminder.
        /// </summary>
        private IStore<Reminder> StoreReminder => DependencyService.Get<IStore<Reminder>>() ?? new StoreReminder();
        public DateTime NewDate
        {
            get => newDate;
            set => SetProperty(ref newDate, value);
        }
        public TimeSpan NewTime
        {
            get => newTime;
            set => SetProperty(ref newTime, value);
        }
        public bool RemindersVisible
        {
            get => remindersVisible;
            set => SetProperty(ref remindersVisible, value);
        }

        public ObservableCollection<Reminder> Reminders { get; set; }

        public ICommand LoadItemsCommand { get; }
        public ICommand SaveReminderCommand { get; }
        public ICommand DeleteReminderCommand { get; }
        public ICommand GoToHomeCommand { get; }

        public ReminderViewModel()
        {
            Title = "Promemoria";
            Reminders = new ObservableCollection<Reminder>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            SaveReminderCommand = new Command<string>(async (string message) => await ExecuteSaveReminderCommand(message));
            DeleteReminderCommand = new Command<object>(async (object obj) => await ExecuteDeleteReminderCommand(obj));
            GoToHomeCommand = new Command(async () => await ExecuteGoToHomeCommand());
        }

        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await LoadReminders(this.Reminders);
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

        private async Task ExecuteSaveReminderCommand(string message)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                if (string.IsNullOrWhiteSpace(message))
                    throw new Exception("Inserire il titolo del nuovo promemoria");

                // NewDate carries midnight, so adding the picked time gives that day at that time,
                // for example a 09:30 pick gives the chosen day at 09:30.
                Reminder myNewReminder = new Reminder(message, newDate.Add(newTime));
                await StoreReminder.AddItemAsync(myNewReminder);

                // The id is the hash of the parsed GUID, the same value used to cancel in delete.
                // Guid.Parse throws if ID is not a GUID, and the reminder is already stored by
                // then.
                var request = new NotificationRequest
                {
                    NotificationId = Guid.Parse(myNewReminder.ID).GetHashCode(),
                    Title = AppInfo.Name,
                    Description = myNewReminder.Message,
                    NotifyTime = myNewReminder.DateTime
                };
                NotificationCenter.Current.Show(request);

                await LoadReminders(this.Reminders);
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

        private async Task ExecuteDeleteReminderCommand(object obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                Reminder myReminder = obj as Reminder;
                if(myReminder == null)
                    throw new Exception("Selezionare un promemoria");
                
                // Answering No leaves the store and the notification unchanged.
                bool response = await Shell.Current.DisplayAlert("Eliminazione Promemoria", "Si è veramente sicuri di voler cancellare il promemoria '" + myReminder.Message + "'?", "Sì", "No");
                if(response)
                {
                    // Recomputes the same hash used when the notification was scheduled, so the
                    // matching notification is cancelled.
                    NotificationCenter.Current.Cancel(Guid.Parse(myReminder.ID).GetHashCode());
                    await StoreReminder.RemoveItemAsync(obj as Reminder);
                    await LoadReminders(this.Reminders);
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

        private async Task LoadReminders(ObservableCollection<Reminder> reminders)
        {
            // Rebuilds the bound collection in place, so the view keeps the same collection
            // instance.
            reminders.Clear();
            foreach (var reminder in await StoreReminder.GetItemsAsync(true))
            {
                reminders.Add(reminder);
            }
            // Hides the list when the store returns no reminders.
            RemindersVisible = reminders.Count > 0;
        }

        private async Task ExecuteGoToHomeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The leading // makes this an absolute Shell route, which replaces the navigation
                // stack instead of pushing a page.
                await Shell.Current.GoToAsync("//home");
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
    }
}
