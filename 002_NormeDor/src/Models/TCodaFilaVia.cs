/*
 * Describes one record with an ID, a code, a description, an active flag and a start and end time
 * for each of seven suffixes from Lun to Dom. Its TipoDato constant is the tag that TRender and
 * TPresenter match to accept it as payload, and TCodeFilaVia gathers several of them into a list.
 */
using System;

namespace NormeDor.Models
{
    public class TCodaFilaVia
    {
        /// <summary>
        /// Built with nameof, so the value is "TCodaFilaVia" and renaming the class changes the tag
        /// that the switch statements match.
        /// </summary>
        public const string TipoDato = nameof(TCodaFilaVia);

        /// <summary>
        /// The only constructor assigns ID from its argument, so this -1 is always overwritten.
        /// </summary>
        public int ID { get; set; } = -1;
        public string Codice { get; set; } = string.Empty;
        public string Descrizione { get; set; } = string.Empty;
        public bool CodaAttiva { get; set; }
        /// <summary>
        /// Each OraI_/OraF_ pair is nullable; null means no time was given for that suffix.
        /// </summary>
        public TimeSpan? OraI_Lun { get; set; }
        public TimeSpan? OraF_Lun { get; set; }
        public TimeSpan? OraI_Mar { get; set; }
        public TimeSpan? OraF_Mar { get; set; }
        public TimeSpan? OraI_Mer { get; set; }
        public TimeSpan? OraF_Mer { get; set; }
        public TimeSpan? OraI_Gio { get; set; }
        public TimeSpan? OraF_Gio { get; set; }
        public TimeSpan? OraI_Ven { get; set; }
        public TimeSpan? OraF_Ven { get; set; }
        public TimeSpan? OraI_Sab { get; set; }
        public TimeSpan? OraF_Sab { get; set; }
        public TimeSpan? OraI_Dom { get; set; }
        public TimeSpan? OraF_Dom { get; set; }

        /// <summary>
        /// Copies every argument as given, with no check that a start precedes its end or that both
        /// members of a pair are set.
        /// </summary>
        public TCodaFilaVia(int aID, string aCodice, string aDescrizione, bool aCodaAttiva, TimeSpan? aOraI_Lun, TimeSpan? aOraF_Lun, TimeSpan? aOraI_Mar, TimeSpan? aOraF_Mar, TimeSpan? aOraI_Mer, TimeSpan? aOraF_Mer, TimeSpan? aOraI_Gio, TimeSpan? aOraF_Gio, TimeSpan? aOraI_Ven, TimeSpan? aOraF_Ven, TimeSpan? aOraI_Sab, TimeSpan? aOraF_Sab, TimeSpan? aOraI_Dom, TimeSpan? aOraF_Dom)
        {
            ID = aID;
            Codice = aCodice;
            Descrizione = aDescrizione;
            CodaAttiva = aCodaAttiva;
            OraI_Lun = aOraI_Lun;
            OraF_Lun = aOraF_Lun;
            OraI_Mar = aOraI_Mar;
            OraF_Mar = aOraF_Mar;
            OraI_Mer = aOraI_Mer;
            OraF_Mer = aOraF_Mer;
            OraI_Gio = aOraI_Gio;
            OraF_Gio = aOraF_Gio;
            OraI_Ven = aOraI_Ven;
            OraF_Ven = aOraF_Ven;
            OraI_Sab = aOraI_Sab;
            OraF_Sab = aOraF_Sab;
            OraI_Dom = aOraI_Dom;
            OraF_Dom = aOraF_Dom;
        }
    }
}
