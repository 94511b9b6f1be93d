// Stand-in for the Fennera platform web API: the Italian codice fiscale (surname, name, birth date and sex, Belfiore/CATNAS code, check letter).
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenneraServer
{
    public static class FiscalCode
    {
        const string Months = "ABCDEHLMPRST";
        static readonly int[] OddValues = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };

        static string Letters(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in (s ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && c < 128 && char.IsLetter(c)) sb.Append(char.ToUpperInvariant(c));
            return sb.ToString();
        }

        static bool IsVowel(char c) => "AEIOU".IndexOf(c) >= 0;

        static string Part(string s, bool isName)
        {
            s = Letters(s);
            string cons = new string(s.Where(c => !IsVowel(c)).ToArray()), vow = new string(s.Where(IsVowel).ToArray());
            if (isName && cons.Length >= 4) return "" + cons[0] + cons[2] + cons[3];
            return (cons + vow + "XXX").Substring(0, 3);
        }

        public static char CheckLetter(string first15)
        {
            int sum = 0;
            for (int i = 0; i < 15; i++)
            {
                char c = first15[i];
                int v = char.IsDigit(c) ? c - '0' : c - 'A';
                sum += i % 2 == 0 ? OddValues[v] : v;
            }
            return (char)('A' + sum % 26);
        }

        public static string Compute(string name, string surname, DateTime birthdate, char sex, string catnas)
        {
            sex = char.ToUpperInvariant(sex);
            if (sex != 'M' && sex != 'F') throw new ArgumentException("sex");
            catnas = (catnas ?? "").Trim().ToUpperInvariant();
            if (catnas.Length != 4 || !char.IsLetter(catnas[0]) || !catnas.Skip(1).All(char.IsDigit)) throw new ArgumentException("birthplace");
            if (Letters(name).Length == 0 || Letters(surname).Length == 0) throw new ArgumentException("name");
            string code = Part(surname, false) + Part(name, true) + (birthdate.Year % 100).ToString("00") + Months[birthdate.Month - 1]
                + (birthdate.Day + (sex == 'F' ? 40 : 0)).ToString("00") + catnas;
            return code + CheckLetter(code);
        }

        public static bool IsWellFormed(string code)
        {
            code = (code ?? "").Trim().ToUpperInvariant();
            return code.Length == 16 && code.All(c => (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')) && CheckLetter(code.Substring(0, 15)) == code[15];
        }
    }
}
