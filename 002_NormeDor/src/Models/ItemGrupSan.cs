/*
 * Pairs a Gruppo string with an Rh string. ToString joins them with no separator, so "AB" and "-"
 * give "AB-".
 */
using System;

namespace NormeDor.Models
{
    public class ItemGrupSan
    {
        public string Gruppo { get; set; }
        public string Rh { get; set; }

        public ItemGrupSan()
        {
            this.Gruppo = String.Empty;
            this.Rh = String.Empty;
        }
        public ItemGrupSan(string gruppo, string rh)
        {
            this.Gruppo = gruppo;
            this.Rh = rh;
        }
         
        public override string ToString()
        {
            return this.Gruppo + this.Rh;
        }

        /// <summary>
        /// Routine veloce per capire se l'oggetto è completo
        /// </summary>
        /// <returns></returns>
        public bool IsComplete()
        {
            // Only the empty string counts as missing, so a null or whitespace value still passes.
            return (this.Gruppo != String.Empty) && (this.Rh != String.Empty);
        }
    }
}
