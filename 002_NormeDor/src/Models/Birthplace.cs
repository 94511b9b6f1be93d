/*
 * Plain data holder for a place of birth, made of five string properties that start as empty
 * strings, so the parameterless constructor leaves no field null; the second constructor copies
 * its arguments as given, nulls included.
 */
namespace NormeDor.Models
{
    public class Birthplace
    {
        // properties
        public string LuogoNascita { get; set; } = string.Empty;
        public string ISTATNascita { get; set; } = string.Empty;
        public string ProvinciaNascita { get; set; } = string.Empty;
        public string COMNAS { get; set; } = string.Empty;
        public string CATNAS { get; set; } = string.Empty;

        public Birthplace() { }
        public Birthplace(string luogoNascita, string iSTATNascita, string provinciaNascita, string cOMNAS, string cATNAS)
        {
            this.LuogoNascita = luogoNascita;
            this.ISTATNascita = iSTATNascita;
            this.ProvinciaNascita = provinciaNascita;
            this.COMNAS = cOMNAS;
            this.CATNAS = cATNAS;
        }
    }
}
