/*
 * Caches the logged-in user's credentials in SecureStorage as Newtonsoft JSON, one entry per
 * concrete user type. Add, update and remove turn a null item or any storage failure into a false
 * result instead of an exception. Reading deserializes the entry as the item's own runtime type
 * and copies selected values into the caller's instance. Update needs an existing entry, so
 * AddItemAsync must run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    /// <summary>
    /// Gestisce la cache delle credenziali utente loggato
    /// </summary>
    public class StoreSaxUser : IStore<ISaxUser>
    {
        /// <summary>
        /// Joined to the runtime type name: an item of type Foo is stored under "User_Foo". Two
        /// instances of the same type therefore share one entry.
        /// </summary>
        readonly string KEYNAME = "User";

        /// <summary>
        /// Crea un istanza
        /// </summary>
        public StoreSaxUser()
        {
        }
        /// <summary>
        /// Aggiunge un item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> AddItemAsync(ISaxUser item)
        {
            try
            {

                if (item == null)
                {
                    // Throwing inside the try sends a null item to the catch, which returns false.
                    throw new Exception();
                }

                // Serializes every public member of the concrete type; SetAsync replaces any
                // earlier entry for that type.
                await SecureStorage.SetAsync(KEYNAME + "_" + item.GetType().Name, JsonConvert.SerializeObject(item));

                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }

        }
        /// <summary>
        /// Aggiorna l'item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> UpdateItemAsync(ISaxUser item)
        {
            try
            {
                if (item == null)
                {
                    throw new Exception();
                }

                // Writes only when Remove reports that an entry existed. With no prior entry the
                // method throws into the catch and returns false, storing nothing.
                if (SecureStorage.Remove(KEYNAME + "_" + item.GetType().Name))
                {
                    await SecureStorage.SetAsync(KEYNAME + "_" + item.GetType().Name, JsonConvert.SerializeObject(item));
                }
                else
                {
                    throw new Exception();
                }

                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }
        /// <summary>
        /// Rimuove l'item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> RemoveItemAsync(ISaxUser item)
        {
            try
            {
                if (item == null)
                {
                    throw new Exception();
                }

                // False both for a null item and when no entry existed for the type.
                return await Task.FromResult(SecureStorage.Remove(KEYNAME + "_" + item.GetType().Name));
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }
        /// <summary>
        /// Ottiene l'item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task GetItemAsync(ISaxUser item)
        {

            // No try here, so a null item or a storage error reaches the caller as an exception.
            var tmp = await SecureStorage.GetAsync(KEYNAME + "_" + item.GetType().Name);
            if (!string.IsNullOrWhiteSpace(tmp))
            {
                // Deserialized as the item's concrete type, so members beyond the interface are
                // restored as well.
                ISaxUser saxUserItem = JsonConvert.DeserializeObject(tmp, Type.GetType(item.GetType().FullName)) as ISaxUser;


                // Values are copied only when the stored username is non-empty; otherwise the item
                // keeps its current values.
                if (!string.IsNullOrWhiteSpace(saxUserItem.Username))
                {
                    item.Username = saxUserItem.Username;
                    item.Token = saxUserItem.Token;
                    // Alias and PortalSessionID are read and written by property name through the
                    // generic helpers.
                    item.SetPropertyValue<string>("Alias", saxUserItem.GetPropertyValue<string>("Alias"));
                    item.SetPropertyValue<string>("PortalSessionID", saxUserItem.GetPropertyValue<string>("PortalSessionID"));

                }
            }

            await Task.CompletedTask;
        }


        /// <summary>
        /// Restituisce la lista dell'item
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<IEnumerable<ISaxUser>> GetItemsAsync(bool forceRefresh = false)
        {
            // Listing is not supported; entries are reachable only by type-name key.
            throw new NotImplementedException();
        }
    }
}
