/*
 * Holds the queue images fetched once from the web API, and is created lazily the first time
 * Instance is read. The constructor starts the request on a background task and returns at once.
 * ImmaginiCode is therefore null until the response arrives, and it stays null if the request
 * throws or returns something else. Readers such as image converters must treat null as not
 * available.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using NormeDor.Services;
using SkiaSharp;
using Xamarin.Essentials;

namespace NormeDor.Models
{
    /// <summary>
    /// Questa è la classe che contiene tutte le immagini delle code lazy
    /// </summary>
    sealed class AppImmaginiCode
    {
        internal TImmaginiCode ImmaginiCode { get; private set; }

        /// <summary>
        /// Costruttore
        /// </summary>
        private AppImmaginiCode()
        {
            Task.Run(async () =>
            {
                // Ottengo le immagini
                try
                {
                    // The 'as' cast gives null when the response is not a TRender, and the next
                    // check treats that like a failed request.
                    var render = await RESTClient.Instance.JsonRequestAsync_OLD("get", Application.Current.Resources["url_webapi"].ToString() + "/clientapp/requestimgscode/") as TRender;
                    if (render != null && render.DatiRender is TImmaginiCode)
                    {
                        this.ImmaginiCode = render.DatiRender as TImmaginiCode;
                    }
                }
                catch (Exception)
                {
                    this.ImmaginiCode = null;
                }
            });
        }
        private static readonly Lazy<AppImmaginiCode> lazy = new Lazy<AppImmaginiCode>(() => new AppImmaginiCode());

        /// <summary>
        /// Getter
        /// </summary>
        internal static AppImmaginiCode Instance { get { return lazy.Value; } }
    }
}
