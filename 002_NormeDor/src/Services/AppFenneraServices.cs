/*
 * Keeps one shared list of services fetched from the web API and starts loading it on a background
 * task when the single instance is first created. A ManualResetEvent acts as a gate:
 * LoadFenneraServices closes it while a request runs and reopens it in finally. The
 * FenneraServices getter blocks on that gate, so a reader waits for a load in progress instead of
 * seeing a half-filled list.
 */
using NormeDor.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static NormeDor.Services.RESTClient;

namespace NormeDor.Services
{
    sealed class AppFenneraServices
    {
        /// <summary>
        /// Starts signalled, so the first load and any early reader are not blocked.
        /// </summary>
        private ManualResetEvent fenneraServicesLoaded = new ManualResetEvent(true);

        private List<TFenneraService> fenneraServices;
        internal List<TFenneraService> FenneraServices
        {
            get
            {
                fenneraServicesLoaded.WaitOne();

                return fenneraServices;
            }
            private set { fenneraServices = value; }
        }

        static readonly Lazy<AppFenneraServices> lazy = new Lazy<AppFenneraServices>(() => new AppFenneraServices());

        internal static AppFenneraServices Instance { get => lazy.Value; }

        ~AppFenneraServices()
        {
            fenneraServicesLoaded.Dispose();
        }

        private AppFenneraServices()
        {
            FenneraServices = new List<TFenneraService>();

            _ = Task.Run(async () => await LoadFenneraServices(true));
        }

        public async Task LoadFenneraServices(bool forceRefresh = false)
        {
            fenneraServicesLoaded.WaitOne();

            try
            {
                fenneraServicesLoaded.Reset();

                // The request runs only when the list exists and is either empty or a refresh is
                // forced; the constructor always forces one.
                if (fenneraServices != null && (fenneraServices.Count < 1 || forceRefresh))
                {
                    try
                    {
                        fenneraServices = await RESTClient.Instance.JsonRequestAsync<List<TFenneraService>>
                        (
                            HTTPMETHOD.GET,
                            $"{Xamarin.Forms.Application.Current.Resources["url_webapi"]}/normedor/checksaxosservices/"
                        );
                    }
                    catch
                    {
                        // A failed request empties the list instead of keeping the previous
                        // entries.
                        fenneraServices?.Clear();
                    }
                }
            }
            finally
            {
                fenneraServicesLoaded.Set();
            }
        }
    }
}
