/*
 * Holds two image streams under one ID and owns them, so Dispose closes both; TRender disposes it
 * as payload on finalization.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace NormeDor.Models
{
    public class TImmaginiCoda : IDisposable
    {
        public const string TipoDato = nameof(TImmaginiCoda);

        public int ID { get; set; } = -1;
        public Stream Immagine { get; set; }
        public Stream ImmagineChiuso { get; set; }

        public TImmaginiCoda(int aID, Stream aImmagine, Stream aImmagineChiuso)
        {
            ID = aID;
            Immagine = aImmagine;
            ImmagineChiuso = aImmagineChiuso;
        }

        /// <summary>
        /// Each stream is disposed and then nulled, so calling Dispose again does nothing and later
        /// readers see null rather than a closed stream.
        /// </summary>
        public void Dispose()
        {
            if (Immagine != null)
            {
                Immagine.Dispose();
                Immagine = null;
            }
            if (ImmagineChiuso != null)
            {
                ImmagineChiuso.Dispose();
                ImmagineChiuso = null;
            }
        }
    }
}
