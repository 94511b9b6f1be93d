/*
 * Holds a single Settings object in memory and mirrors three of its fields to SecureStorage, one
 * key each: the server IP as text, the interpreter flag as "True"/"False", and the voice commands
 * in the separator-based text format of ToDictionaryString and ToDictionary. The constructor loads
 * them by blocking on each read, and any failure resets all three to defaults. Add and update
 * replace the cached object and write all three keys; remove clears both the cache and storage;
 * get copies the cached values into the caller's instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeDor.Services.Interfaces;
using ZXing;
using Xamarin.Essentials;
using NormeDor.Models;

namespace NormeDor.Services
{
    /// <summary>
    /// Implementa la gestone delle preferenze
    /// </summary>
    public class StoreSettings : IStore<NormeDor.Models.Settings>
    {

        /// <summary>
        /// Cached settings that GetItemAsync serves without going back to storage.
        /// </summary>
        Settings settings;

        /// <summary>
        /// Key prefix, so the server address is stored under "UserSettings_SrvIPAddress".
        /// </summary>
        readonly string USER = "UserSettings" + "_";

        /// <summary>
        /// Ctor
        /// </summary>
        public StoreSettings()
        {
            settings = new Settings();
            try
            {

                // A constructor cannot await, so each read waits synchronously through Result.
                var sharedIp = SecureStorage.GetAsync(this.USER + "SrvIPAddress").Result;
                if (!string.IsNullOrWhiteSpace(sharedIp))
                {
                    settings.SrvIPAddress = sharedIp;
                }
                else
                {
                    settings.SrvIPAddress = string.Empty;
                }
                var strItp = SecureStorage.GetAsync(this.USER + "DettVocInterpreter").Result;

                // Text written by bool.ToString parses back; a missing or unparseable value leaves
                // the Settings default.
                if (bool.TryParse(strItp, out var interpreter))
                {
                    settings.DettVocInterpreter = interpreter;
                }

                var strCmds = SecureStorage.GetAsync(this.USER + "VoiceCommands").Result;
                if (!string.IsNullOrWhiteSpace(strCmds))
                {
                    settings.VoiceCommands = strCmds.ToDictionary();
                }
                else
                {
                    settings.VoiceCommands = null;
                }




            }
            catch (Exception)
            {
                // Any failure while loading resets all three fields, even ones already read
                // successfully.
                settings.SrvIPAddress = string.Empty;
                settings.DettVocInterpreter = false;
                settings.VoiceCommands = null;
            }

        }




        /// <summary>
        /// Aggiunge un item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> AddItemAsync(Settings item)
        {
            if (settings == null)
            {
                return await Task.FromResult(false);
            }
            try
            {

                // The caller's object is kept by reference, so later changes the caller makes to
                // it show up in the cache.
                settings = item;

                await SecureStorage.SetAsync(this.USER + "SrvIPAddress", settings.SrvIPAddress);
                await SecureStorage.SetAsync(this.USER + "DettVocInterpreter", settings.DettVocInterpreter.ToString());
                // Null or empty commands are stored as empty text, which the constructor reads
                // back as null. If a write fails midway, the earlier keys already hold new values
                // and the method returns false.
                await SecureStorage.SetAsync(this.USER + "VoiceCommands", settings.VoiceCommands.ToDictionaryString());
                return await Task.FromResult(true);
            }
            catch
            {
                return await Task.FromResult(false);
            }
        }
        /// <summary>
        /// Agiorna l'item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> UpdateItemAsync(Settings item)
        {
            if (settings == null)
            {
                return await Task.FromResult(false);
            }
            try
            {
                settings = item;

                // Each key is removed before being rewritten; otherwise this matches AddItemAsync.
                SecureStorage.Remove(this.USER + "SrvIPAddress");
                await SecureStorage.SetAsync(this.USER + "SrvIPAddress", settings.SrvIPAddress);
                SecureStorage.Remove(this.USER + "DettVocInterpreter");
                await SecureStorage.SetAsync(this.USER + "DettVocInterpreter", settings.DettVocInterpreter.ToString());

                SecureStorage.Remove(this.USER + "VoiceCommands");
                await SecureStorage.SetAsync(this.USER + "VoiceCommands", settings.VoiceCommands.ToDictionaryString());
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
        public async Task<bool> RemoveItemAsync(Settings item)
        {
            if (settings == null)
            {
                return await Task.FromResult(false);
            }
            try
            {
                // The item argument is ignored; the cached values are reset in place.
                settings.SrvIPAddress = string.Empty;
                settings.DettVocInterpreter = false;
                // Clear empties the dictionary object itself, so callers that received it through
                // GetItemAsync see it emptied too.
                settings.VoiceCommands?.Clear();
                settings.VoiceCommands = null;

                SecureStorage.Remove(this.USER + "SrvIPAddress");
                SecureStorage.Remove(this.USER + "DettVocInterpreter");
                SecureStorage.Remove(this.USER + "VoiceCommands");
                return await Task.FromResult(true);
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
        public async Task GetItemAsync(Settings item)
        {
            if (settings == null)
            {
                await Task.FromException(null);
            }

            // Values are copied field by field, but VoiceCommands is shared by reference with the
            // cache.
            item.DettVocInterpreter = settings.DettVocInterpreter;
            item.SrvIPAddress = settings.SrvIPAddress;
            item.VoiceCommands = settings.VoiceCommands;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Restituisce la lista di item
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<IEnumerable<Settings>> GetItemsAsync(bool forceRefresh = false)
        {
            // Listing is not supported, since only one settings object exists.
            throw new NotImplementedException();
        }
    }



}
