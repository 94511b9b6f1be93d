/*
 * Form payloads that pair a list of master/detail questions with a ClazzName string naming the
 * concrete type. Each subclass adds one field: a nullable booking code, a Patient, or an ISaxUser.
 * Each subclass passes its own class name to the base constructor as a literal, so renaming a
 * class leaves ClazzName unchanged.
 */
using System.Collections.Generic;

namespace NormeDor.Models
{
    #region FormData

    public class FormData
    {
        /// <summary>
        /// The initializer and the parameterless constructor both set "FormData", and because the
        /// setter is private only constructors can change it.
        /// </summary>
        public string ClazzName { get; private set; } = "FormData";
        public List<MasterDetailQuestion> Questions { get; set; }

        public FormData()
        {
            this.ClazzName = "FormData";
            this.Questions = new List<MasterDetailQuestion>();
        }

        public FormData(string clazzName)
        {
            this.ClazzName = clazzName;
            this.Questions = new List<MasterDetailQuestion>();
        }

        /// <summary>
        /// The list is stored by reference, not copied, so later changes by the caller show
        /// through. A null argument leaves Questions null, unlike the other two constructors.
        /// </summary>
        public FormData(string clazzName, List<MasterDetailQuestion> questions)
        {
            this.ClazzName = clazzName;
            this.Questions = questions;
        }
    }

    public class FormDataCodPrenot : FormData
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public int? CodPrenot { get; set; }

        public FormDataCodPrenot()
            : base("FormDataCodPrenot")
        {
        }

        public FormDataCodPrenot(int codPrenot)
            : base("FormDataCodPrenot")
        {
            this.CodPrenot = codPrenot;
        }

        public FormDataCodPrenot(int codPrenot, List<MasterDetailQuestion> questions)
            : base("FormDataCodPrenot", questions)
        {
            this.CodPrenot = codPrenot;
        }
    }

    public class FormDataPatient : FormData
    {
        public Patient Patient { get; set; }

        public FormDataPatient()
            : base("FormDataPatient")
        {
        }

        public FormDataPatient(Patient patient)
             : base("FormDataPatient")
        {
            this.Patient = patient;
        }

        public FormDataPatient(Patient user, List<MasterDetailQuestion> questions)
            : base("FormDataPatient", questions)
        {
            this.Patient = user;
        }
    }
    public class FormDataSaxUser : FormData
    {
        public ISaxUser SaxUser { get; set; }

        public FormDataSaxUser()
            : base("FormDataSaxUser")
        {
        }

        public FormDataSaxUser(ISaxUser saxUser)
             : base("FormDataSaxUser")
        {
            this.SaxUser = saxUser;
        }

        public FormDataSaxUser(ISaxUser saxUser, List<MasterDetailQuestion> questions)
            : base("FormDataSaxUser", questions)
        {
            this.SaxUser = saxUser;
        }
    }
    #endregion
}
