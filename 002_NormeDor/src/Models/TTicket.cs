/*
 * Holds one payload stream under an ID and owns it; Dispose closes the stream and nulls it, so a
 * second call does nothing.
 */
using System;
using System.IO;

namespace NormeDor.Models
{
    public class TTicket : IDisposable
    {
        public const string TipoDato = nameof(TTicket);

        public int ID { get; set; } = -1;
        public Stream Payload { get; set; }

        public TTicket(int aID, Stream aPayload)
        {
            ID = aID;
            Payload = aPayload;
        }

        public void Dispose()
        {
            if (Payload != null)
            {
                Payload.Dispose();
                Payload = null;
            }
        }
    }
}
