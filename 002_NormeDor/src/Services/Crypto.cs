using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace NormeDor.Services
{
    internal static class Crypto
    {
        public static string GetSecRand(int length = 6)
        {
            if (length < 0 || length % 2 != 0)
            {
                throw new ArgumentException("length not valid");
            }

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[length / 2];
                rng.GetBytes(bytes);

                return BitConverter.ToString(bytes).Replace("-", "");
            }
        }

        /// <summary>
        /// Funzione di hash in SHA1
        /// </summary>
        /// <param name="value">Valore da hashare in SHA1</param>
        /// <returns>Valore hashato in SHA1</returns>
        internal static byte[] SHA1(this byte[] value)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                return sha1.ComputeHash(value);
            }
        }

        /// <summary>
        /// Funzione di hash in SHA1
        /// </summary>
        /// <param name="value">Valore da hashare in SHA1</param>
        /// <returns>Valore hashato in SHA1</returns>
        internal static string SHA1(this string value)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                // This is one implementation of the abstract class SHA1.
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        /// <summary>
        /// Funzione di encrypt con algoritmo Rijndael
        /// </summary>
        /// <param name="plainText">Testo in plain da cryptare con Rijndael</param>
        /// <param name="Key">Chiave di encrypt</param>
        /// <param name="IV">Iv di encrypt</param>
        /// <returns>Testo crittato</returns>
        internal static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            byte[] encrypted = null;

            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Create a RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = Rijndael.Create())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Funzione di decrypt con algoritmo Rijndael
        /// </summary>
        /// <param name="cipherText">Testo cryptato con Rijndael</param>
        /// <param name="Key">Chiave di decrypt</param>
        /// <param name="IV">Iv di decrypt</param>
        /// <returns>Testo decryptato</returns>
        internal static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            string plaintext = null;

            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = Rijndael.Create())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
