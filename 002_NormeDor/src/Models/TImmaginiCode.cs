/*
 * Collects TImmaginiCoda items in a list tagged TImmaginiCode; it has no Dispose of its own, so
 * its streams are freed only through each item.
 */
using System.Collections.Generic;

namespace NormeDor.Models
{
    public class TImmaginiCode
    {
        public const string TipoDato = nameof(TImmaginiCode);

        public List<TImmaginiCoda> ImmaginiCode { get; set; }

        public TImmaginiCode()
        {
            ImmaginiCode = new List<TImmaginiCoda>();
        }

        /// <summary>
        /// Ignores null items, and does nothing if the list was replaced with null.
        /// </summary>
        public void Add(TImmaginiCoda aImmaginiCoda)
        {
            if (ImmaginiCode != null && aImmaginiCoda != null)
            {
                ImmaginiCode.Add(aImmaginiCoda);
            }
        }
    }
}
