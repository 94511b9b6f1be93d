/*
 * Carries a polling timeout, a type tag and a payload chosen by that tag. It releases the streams
 * of TImmaginiCoda or TTicket payloads when finalized.
 */
using Newtonsoft.Json;
using System;

namespace NormeDor.Models
{
    public class TRender
    {
        public int TimeoutPolling { get; set; } = 0;
        public string TipoDato { get; set; } = string.Empty;
        public object DatiRender { get; set; }

        /// <summary>
        /// Known tags keep the payload through an as cast, which gives null on a type mismatch. An
        /// unknown tag given with a payload is cleared to empty, and DatiRender stays null. A null
        /// payload or an empty tag skips the switch and keeps the tag as given.
        /// </summary>
        public TRender(int aTimeoutPolling, string aTipoDato, object aDatiRender)
        {
            TimeoutPolling = aTimeoutPolling;
            TipoDato = aTipoDato;
            if (!String.IsNullOrEmpty(TipoDato) && aDatiRender != null)
            {
                switch (TipoDato)
                {
                    case TCodaFilaVia.TipoDato: DatiRender = aDatiRender as TCodaFilaVia; break;
                    case TCodeFilaVia.TipoDato: DatiRender = aDatiRender as TCodeFilaVia; break;
                    case TImmaginiCoda.TipoDato: DatiRender = aDatiRender as TImmaginiCoda; break;
                    case TImmaginiCode.TipoDato: DatiRender = aDatiRender as TImmaginiCode; break;
                    case TCheckUpdate.TipoDato: DatiRender = aDatiRender as TCheckUpdate; break;
                    default:
                        TipoDato = string.Empty;
                        DisposeDatiRender();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object, so the streams of an undisposed
        /// TImmaginiCoda or TTicket payload are freed then at the latest.
        /// </summary>
        ~TRender()
        {
            DisposeDatiRender();
        }

        private void DisposeDatiRender()
        {
            if (DatiRender != null)
            {
                if (DatiRender is TImmaginiCoda)
                {
                    ((TImmaginiCoda)DatiRender).Dispose();
                }
                if (DatiRender is TTicket)
                {
                    ((TTicket)DatiRender).Dispose();
                }
                // Clearing the reference makes a second call do nothing.
                DatiRender = null;
            }
        }
    }
}
