/*
 * Persists each QRCode as its own JSON entry in SecureStorage, keyed by a fixed prefix plus the
 * item's ID. Writing the same ID again replaces the entry, so update is just add. Reading fills
 * the caller's instance in place instead of returning a new object, and listing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using NormeDor.Models;
using NormeDor.Services.Interfaces;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public class StoreQRCode : IStore<QRCode>
    {
        /// <summary>
        /// Key prefix joined to the ID with a dot, so a code with ID 7 is stored under "QRCode.7".
        /// </summary>
        const string PARTIALKEY = "QRCode";

        /// <summary>
        /// ctor
        /// </summary>
        public StoreQRCode()
        {

        }

       
       /// <summary>
       /// Aggiunge un item
       /// </summary>
       /// <param name="item"></param>
       /// <returns></returns>
       /// <exception cref="T:System.ArgumentNullException"></exception>
        public async Task<bool> AddItemAsync(QRCode item)
        {
            if (item == null)
            {
                // A null item is rejected with an exception, unlike other stores that return
                // false.
                throw new ArgumentNullException("item");
            }

            // Serialized with System.Text.Json to UTF-8 bytes and turned back into a string;
            // SetAsync overwrites any existing value for the same key.
            await SecureStorage.SetAsync(PARTIALKEY + "." + item.ID, Encoding.UTF8.GetString(JsonSerializer.SerializeToUtf8Bytes(item)));


            // True only once the write completed; storage exceptions propagate to the caller.
            return true;
        }
        /// <summary>
        /// Aggiorna un item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Task<bool> UpdateItemAsync(QRCode item)
        {
            // Works as an update because AddItemAsync overwrites the entry under the same ID key.
            return AddItemAsync(item);
        }
       /// <summary>
       /// Rimuove
       /// </summary>
       /// <param name="item"></param>
       /// <returns></returns>
        public Task<bool> RemoveItemAsync(QRCode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Returns whether SecureStorage reported removing the key; false when nothing was
            // stored for this ID.
            return Task.FromResult(SecureStorage.Remove(PARTIALKEY + "." + item.ID));
        }

        /// <summary>
        /// Ottiene un item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task GetItemAsync(QRCode item)
        {
            var serializedQRCodes = await SecureStorage.GetAsync(PARTIALKEY + "." + item.ID);
            if (!string.IsNullOrWhiteSpace(serializedQRCodes))
            {
                // The stored copy is poured into the caller's instance by CopyTo; when no entry
                // exists the item is left unchanged.
                var newQrCodes = JsonSerializer.Deserialize<QRCode>(serializedQRCodes);
                if(newQrCodes!=null){
                    newQrCodes.CopyTo(item);
                }
            }
            await Task.CompletedTask;
        }
        /// <summary>
        /// Restituisce la lista di item
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<IEnumerable<QRCode>> GetItemsAsync(bool forceRefresh = false)
        {
            // Listing is not supported because entries are only reachable by individual ID keys.
            throw new NotImplementedException();
        }



    }



}
