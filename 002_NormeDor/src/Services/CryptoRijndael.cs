using System;
using System.IO;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace NormeDor.Services
{
    /// <summary>
    /// Wraps RijndaelManaged with one key and iv, and transforms MemoryStream contents in place.
    /// </summary>
    internal class CryptoRijndael : IDisposable
    {
        #region variabili privati
        private RijndaelManaged rmCrypto;

        // Array di byte che indica la chiave utilizzata per la cifratura/decifratura
        private byte[] key;

        // Array di byte che indica il vettore di cifratura utilizzato per la cifratura/decifratura
        private byte[] iv;
        #endregion variabili privati

        // Istanziazione del CryptoRijndael SENZA la specifica della chiave e/o dell'IV: genero chiave e iv randomici che poi utilizzo con il Rijndael

        #region costruttori

        // costruttore con generazione random di chiave e vettore di cifratura
        internal CryptoRijndael()
        {
            // inizializzo il decryptor
            rmCrypto = new RijndaelManaged();

            // generazione della chiave random per il decryptor
            rmCrypto.GenerateKey();

            // salvataggio della chiave random generata per l'utilizzo
            key = rmCrypto.Key;

            // generazione della vettore di cifratura random per il decryptor
            rmCrypto.GenerateIV();

            // salvataggio del vettore di cifratura random generato per l'utilizzo
            iv = rmCrypto.IV;
        }

        // costruttore che istanzia il gestore di cifratura con una chiave e iv specifici
        internal CryptoRijndael(byte[] key, byte[] iv)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (iv == null)
                throw new ArgumentNullException("iv");

            // inizializzo il decryptor
            rmCrypto = new RijndaelManaged();

            // caricament dei valori passati come argomento
            this.key = key;
            // The arrays are kept by reference, so Dispose zeroes the caller's own key and iv
            // arrays.
            this.iv = iv;
        }
        #endregion costruttori

        #region metodi implementati di IDisposable

        // metodo che implementa il rilascio dei valori
        public void Dispose()
        {
            if (key != null)
                Array.Clear(key, 0, key.Length);
            if (iv != null)
                Array.Clear(iv, 0, iv.Length);
            if (rmCrypto != null)
                rmCrypto.Dispose();
        }
        #endregion metodi implementati di IDisposable

        #region funzioni
        // metodo che implementa la cifratura della stringa passata come input come stream
        internal async Task EncryptStreamAsync(MemoryStream stream)
        {
            // An empty stream is rejected the same way as a null one.
            if (stream == null || stream.Length <= 0)
                throw new ArgumentNullException("stream");

            if (rmCrypto == null || key == null || key.Length == 0 || iv == null || iv.Length == 0)
                throw new Exception("Classe non inizializzata correttamente");

            // Rewound so the whole content is transformed wherever the caller left Position.
            stream.Position = 0;

            // Read mode pulls the source through the encryptor, and leaveOpen true keeps the
            // caller's stream usable after the CryptoStream is disposed. With the default 16-byte
            // block and PKCS7 padding, 20 input bytes become 32 and 16 also become 32.
            using (CryptoStream myCryptStream = new CryptoStream(stream, rmCrypto.CreateEncryptor(key, iv), CryptoStreamMode.Read, true))
            {
                MemoryStream myResult = new MemoryStream();

                try
                {
                    await myCryptStream.CopyToAsync(myResult);
                    // The source is truncated only after the whole transform has completed, so a
                    // failure leaves its bytes unchanged.
                    stream.SetLength(0);
                    myResult.WriteTo(stream);
                    // Rewound so the caller reads the result from the start.
                    stream.Position = 0;
                }
                catch
                {
                    if (myResult != null)
                    {
                        myResult.Dispose();
                    }

                    throw;
                }
            }
        }

        // metodo che implementa la decifratura della stringa passata come input come stream
        internal async Task DecryptStreamAsync(MemoryStream stream)
        {
            if (stream == null || stream.Length <= 0)
                throw new ArgumentNullException("stream");

            if (rmCrypto == null || key == null || key.Length == 0 || iv == null || iv.Length == 0)
                throw new Exception("Classe non inizializzata correttamente");

            stream.Position = 0;

            using (CryptoStream myCryptStream = new CryptoStream(stream, rmCrypto.CreateDecryptor(key, iv), CryptoStreamMode.Read, true))
            {
                MemoryStream myResult = new MemoryStream();

                try
                {
                    // A wrong key or iv, or altered data, usually surfaces here as a
                    // CryptographicException during padding removal, which the catch rethrows
                    // unchanged.
                    await myCryptStream.CopyToAsync(myResult);
                    // The ciphertext is replaced in place only once decryption has succeeded.
                    stream.SetLength(0);
                    myResult.WriteTo(stream);
                    stream.Position = 0;
                }
                catch
                {
                    if (myResult != null)
                    {
                        myResult.Dispose();
                    }

                    throw;
                }
            }
        }
        #endregion funzioni
    }
}
