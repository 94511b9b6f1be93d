/*
 * Collects TCodaFilaVia records in a list and is accepted as TRender payload under its TipoDato
 * tag.
 */
using System.Collections.Generic;

namespace NormeDor.Models
{
    public class TCodeFilaVia
    {
        public const string TipoDato = nameof(TCodeFilaVia);

        public List<TCodaFilaVia> CodeFilaVia { get; set; }

        public TCodeFilaVia()
        {
            CodeFilaVia = new List<TCodaFilaVia>();
        }

        /// <summary>
        /// Skips null items, and does nothing if the list was replaced with null.
        /// </summary>
        public void Add(TCodaFilaVia aCodaFilaVia)
        {
            if (CodeFilaVia != null && aCodaFilaVia != null)
            {
                CodeFilaVia.Add(aCodaFilaVia);
            }
        }
    }
}
