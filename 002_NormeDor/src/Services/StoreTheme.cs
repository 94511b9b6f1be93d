using NormeDor.Models;
using NormeDor.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NormeDor.Services
{
    /// <summary>
    /// Gestisce le informazioni sul tema (colore, modalità scura/chiara).
    /// </summary>
    public partial class StoreTheme : IStore<Theme>
    {
        readonly string COLOR;

        readonly string sharedName;

        private Color color;

        /// <summary>
        /// Crea una instanza di 
        /// </summary>
        public StoreTheme()
        {
            this.COLOR = "UserTheme";

            this.sharedName = AppInfo.PackageName + ".theme";

            //provo ad ottenere la stringa del primo colore del tema
            color = (Color)Application.Current.Resources["Primary"];

            if (!Preferences.ContainsKey(COLOR, this.sharedName))
            {
                Preferences.Set(COLOR, color.GetHexString(), this.sharedName);

                return;
            }

            var tmp = Preferences.Get(COLOR, string.Empty, this.sharedName);
            if (tmp != string.Empty)
            {
                color = Color.FromHex(tmp);
            }

        }

        /// <summary>
        /// Aggiunge l'item alla cache
        /// NOT IMPLEMENTED
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<bool> AddItemAsync(Theme item)
        {
           throw new NotImplementedException();
        }

        /// <summary>
        /// Aggiorna le informazioni sul tema
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<bool> UpdateItemAsync(Theme item)
        {
            try
            {
                var c = (Color)item.ColorPrimary;
                color = (Color)Application.Current.Resources["Primary"];
                if (Preferences.ContainsKey(COLOR, this.sharedName))
                {
                    Preferences.Remove(COLOR, this.sharedName);
                }

                color = c;
                Preferences.Set(COLOR, color.GetHexString(), this.sharedName);

                return await Task.FromResult(true);
            }
            catch
            {
                color = item.ColorPrimary;

                Preferences.Set(COLOR, ((Color)item.ColorPrimary).GetHexString(), this.sharedName);

                return await Task.FromResult(false);
            }

        }

        /// <summary>
        /// Rimuove l'item dalla cache
        /// NOT IMPLEMENTED
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<bool> RemoveItemAsync(Theme item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ottiene il tema utente dalla cache
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task GetItemAsync(Theme item)
        {
            item.ColorPrimary = color;
            await Task.CompletedTask;
        }

        /// <summary>
        /// NOT IMPLEMENTED
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        /// <exception cref="T:System.NotImplementedException"></exception>
        public Task<IEnumerable<Theme>> GetItemsAsync(bool forceRefresh = false)
        {
            throw new NotImplementedException();
        }
    }



}
