using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeDor.Services
{
    /// <summary>
    /// Keys and values must not contain RS or US, or the string will not read back as the same
    /// dictionary.
    /// </summary>
    static class DictionaryExtensions
    {
        /// <summary>
        /// Separatore per le coppie di elementi del dizionario "U+001E" - "Record Separator"
        /// </summary>
        internal static readonly char RS = '\u001E';
        /// <summary>
        /// Separatore per le coppie chiave-valore del dizionario "U+001F" - "Unit Separator"
        /// </summary>
        internal static readonly char US = '\u001F';

        /// <summary>
        /// Converte una stringa in un dizionario
        /// </summary>
        /// <param name="stringDictionary"></param>
        /// <returns></returns>
        internal static Dictionary<string, string> ToDictionary(this string stringDictionary)
        {
            if (string.IsNullOrWhiteSpace(stringDictionary))
            {
                return null;
            }
            var dic = new Dictionary<string, string>();


            try
            {
                // Empty entries are dropped because ToDictionaryString ends every pair with RS,
                // e.g. {a:1, b:2} becomes "a US 1 RS b US 2 RS".
                var items = stringDictionary.Split(new[] { RS }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    // A pair without US, or a repeated key, throws and the whole result becomes
                    // null; text after a second US is ignored.
                    var sub = item.Split(new[] { US }, StringSplitOptions.None);
                    dic.Add(sub[0], sub[1]);
                }
            }
            catch
            {
                dic.Clear();
                dic = null;
            }

            return dic;

        }
        /// <summary>
        /// Converte un dizionario in una stringa
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        internal static string ToDictionaryString(this Dictionary<string, string> dictionary)
        {
            // An empty dictionary gives an empty string, which ToDictionary reads back as null
            // rather than as an empty dictionary.
            if (dictionary == null || dictionary.Count < 1)
            {
                return string.Empty;
            }

            var stringDictionary = string.Empty;

            try
            {
                foreach (var item in dictionary)
                {
                    stringDictionary += item.Key + US.ToString() + item.Value + RS;
                }
            }
            catch
            {
                stringDictionary = string.Empty;
            }


            return stringDictionary;
        }




    }
}
