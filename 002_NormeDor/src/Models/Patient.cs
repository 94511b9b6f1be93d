/*
 * Patient record whose Name and Surname setters store upper-cased copies, so "abc" reads back as
 * "ABC"; FiscalCode and the other fields are stored as given.
 */
using System;

namespace NormeDor.Models
{
    public class Patient
    {
        private string name = string.Empty;
        private string surname = string.Empty;
        public string FiscalCode { get; set; } = string.Empty;
        /// <summary>
        /// ToUpper uses the current culture and throws NullReferenceException when null is
        /// assigned, including when null comes through either constructor.
        /// </summary>
        public string Name { get => name; set => name = value.ToUpper(); }
        public string Surname { get => surname; set => surname = value.ToUpper(); }
        public DateTime? Birthdate { get; set; }
        public char Sex { get; set; }
        public Birthplace Birthplace { get; set; }
        /// <summary>
        /// Leaves Birthdate and Birthplace null and Sex as the null character.
        /// </summary>
        public Patient() { }
        public Patient(string name, string surname, DateTime? birthDate, char sex)
        {
            this.Name = name;
            this.Surname = surname;
            this.Birthdate = birthDate;
            this.Sex = sex;
        }
        public Patient(string name, string surname, DateTime? birthDate, char sex, Birthplace birthplace, string fiscalCode)
        {
            this.Name = name;
            this.Surname = surname;
            this.Birthdate = birthDate;
            this.Sex = sex;
            this.Birthplace = birthplace;
            this.FiscalCode = fiscalCode;
        }
    }
}
