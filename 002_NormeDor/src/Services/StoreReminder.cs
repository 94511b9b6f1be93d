/*
 * Keeps all reminders in an in-memory list and mirrors it as one JSON array in Preferences, inside
 * a shared container named after the app package. The constructor creates the stored entry or
 * loads it. Add and remove change the list and then rewrite the whole array. Update is
 * remove-by-ID followed by add. GetItemAsync reads from memory, and GetItemsAsync reloads from
 * Preferences only on request.
 */
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public class StoreReminder : IStore<Reminder>
    {
        /// <summary>
        /// Preferences key holding the serialized array of every reminder.
        /// </summary>
        private const string KEY = "UserReminders";

        List<Reminder> reminders;

        /// <summary>
        /// Container name, for example "com.app.reminders" when the package name is "com.app".
        /// </summary>
        readonly string SHAREDNAME = AppInfo.PackageName + ".reminders";

        public StoreReminder()
        {
            reminders = new List<Reminder>();
            // On first run an empty entry is created so the ContainsKey checks in Add and Remove
            // succeed later.
            if (!Preferences.ContainsKey(KEY, SHAREDNAME))
            {
                Preferences.Set(KEY, string.Empty, SHAREDNAME);
                return;
            }


            var previousReminders = Preferences.Get(KEY, string.Empty, SHAREDNAME);
            if (!string.IsNullOrWhiteSpace(previousReminders))
            {
                // An empty stored value is skipped, since deserializing an empty string throws;
                // the list then stays empty.
                reminders = JsonSerializer.Deserialize<List<Reminder>>(previousReminders);
            }
        }



        public async Task<bool> AddItemAsync(Reminder item)
        {
            // The list can be null only if the stored JSON was the literal null.
            if (reminders == null)
            {
                return await Task.FromResult(false);
            }

            try
            {
                // The item is appended before the key check, so if that check throws it stays in
                // memory unsaved while the method returns false.
                reminders.Add(item);

                if (!Preferences.ContainsKey(KEY, SHAREDNAME))
                {
                    throw new Exception();
                }

                // The full list is serialized on every add, replacing the previous array.
                var newReminders = Encoding.UTF8.GetString(JsonSerializer.SerializeToUtf8Bytes(reminders));
                Preferences.Set(KEY, newReminders, SHAREDNAME);
                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }
        public async Task<bool> UpdateItemAsync(Reminder item)
        {
            if (reminders == null)
            {
                return await Task.FromResult(false);
            }
            try
            {
                // Matched by ID. Removing then adding moves the reminder to the end: for A(1),
                // B(2), C(3), updating B gives A, C, B.
                Reminder rem = reminders.Find(x => x.ID == item.ID);
                if (rem == null)
                {
                    rem = item;
                }
                else
                {
                    // The removal result is not checked; AddItemAsync then writes the list again.
                    await RemoveItemAsync(rem);
                    rem = item;
                }
                return await Task.FromResult(await AddItemAsync(rem));
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }
        public async Task<bool> RemoveItemAsync(Reminder item)
        {
            if (!Preferences.ContainsKey(KEY, SHAREDNAME) || reminders == null)
            {
                return await Task.FromResult(false);
            }

            // An unknown ID gives FindIndex -1, RemoveAt throws, and the catch returns false
            // without writing anything.
            try
            {
                //cerco la posizione dell' item nella lista appunti
                var index = reminders.FindIndex((x) => x.ID == item.ID);

                //rimuovo
                reminders.RemoveAt(index);
                var newReminders = Encoding.UTF8.GetString(JsonSerializer.SerializeToUtf8Bytes(reminders));
                Preferences.Set(KEY, newReminders, SHAREDNAME);
                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }

        public async Task GetItemAsync(Reminder item)
        {
            if (reminders == null || item == null)
            {
                // Awaiting a faulted task rethrows its exception, so a null list or item makes the
                // method throw.
                await Task.FromException(new Exception());
            }

            // The in-memory copy is copied into the caller's instance; an unknown ID leaves the
            // item untouched.
            var deserializedItem = reminders.Find(x => x.ID == item.ID);
            if (deserializedItem != null)
            {
                deserializedItem.CopyTo(item);
            }

            await Task.CompletedTask;
        }

        public async Task<IEnumerable<Reminder>> GetItemsAsync(bool forceRefresh = false)
        {

            // Reloads from Preferences and replaces the list; an empty stored value keeps the
            // current list.
            if (forceRefresh)
            {
                var previousReminders = Preferences.Get(KEY, string.Empty, SHAREDNAME);
                if (!string.IsNullOrWhiteSpace(previousReminders))
                {
                    reminders = JsonSerializer.Deserialize<List<Reminder>>(previousReminders);
                }
            }

            // Returns the store's own list object, not a copy, so later adds and removes show
            // through it.
            return await Task.FromResult(reminders);
        }


    }


}
