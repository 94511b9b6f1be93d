/*
 * An extension method rewrites text by replacing each dictionary value found in it with its key,
 * case-insensitively, entry by entry in dictionary order. A blank text, or a null or empty
 * dictionary, gives an empty string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NormeDor.Services
{
    internal static class DettVocInterpreter
    {
        #region functions
        internal static string DettVocInterpreterProcessing(this string text, Dictionary<string, string> comandi)
        {
            if (string.IsNullOrWhiteSpace(text) || comandi == null || comandi.Count < 1)
            {
                return string.Empty;
            }

            string sReturn = text;

            foreach (var item in comandi)
            {
                if (sReturn.ToLower().Contains(item.Value))
                {
                    // If the first exact match has a space before it, the space is swallowed too.
                    // For example, {",": "virgola"} turns "ciao virgola mondo" into "ciao, mondo".
                    // item.Value is used as a regex pattern.
                    if (sReturn.IndexOf(item.Value) - 1 >= 0 && sReturn[sReturn.IndexOf(item.Value) - 1] == ' ')
                    {
                        sReturn = Regex.Replace(sReturn, " " + item.Value, item.Key, RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        sReturn = Regex.Replace(sReturn, item.Value, item.Key, RegexOptions.IgnoreCase);
                    }
                }
            }

            return sReturn;
        }
        #endregion functions
    }
}
