/*
 * Pairs a client timestamp and name with a payload whose type is given by the TipoDato tag.
 */
using System;

namespace NormeDor.Models
{
    public class TPresenter
    {
        public DateTime? DataOraClient { get; set; }
        public string ClientName { get; set; } = string.Empty;
        public string TipoDato { get; set; } = string.Empty;
        public object DatiPresenter { get; set; } = null;

        /// <summary>
        /// Only the TCodaFilaVia and TVocText tags keep their payload; any other non-empty tag
        /// given with a payload is cleared to empty. The as cast gives null on a mismatch, so the
        /// tag TVocText with a TCodaFilaVia object leaves DatiPresenter null while the tag stays.
        /// </summary>
        public TPresenter(DateTime? aDataOraClient, string aClientName, string aTipoDato, object aDatiPresenter)
        {
            DataOraClient = aDataOraClient;
            ClientName = aClientName;
            TipoDato = aTipoDato;
            if (!String.IsNullOrEmpty(TipoDato) && aDatiPresenter != null)
            {
                switch (TipoDato)
                {
                    case TCodaFilaVia.TipoDato: DatiPresenter = aDatiPresenter as TCodaFilaVia; break;
                    case TVocText.TipoDato: DatiPresenter = aDatiPresenter as TVocText; break;
                    default:
                        TipoDato = string.Empty;
                        break;
                }
            }
        }
    }
}
