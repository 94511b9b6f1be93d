using System;
using System.Text.Json.Serialization;

namespace NormeDor.Models
{
    /// <summary>
    /// Questa è la classe per la gestione dei promemoria dell'utente.
    /// </summary>
    public class Reminder
    {
        #region CLASS_VARIABLES

        public string ID { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public DateTime DateTime { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Reminder()
        {
            // A fresh GUID for each instance. Use the three-argument constructor to restore a
            // known ID.
            this.ID = Guid.NewGuid().ToString();
            Message = string.Empty;
            // Local time, including the time of day.
            DateTime = DateTime.Now;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Messaggio</param>
        /// <param name="date">Data del reminder</param>
        public Reminder(string message, DateTime date) 
        {
            this.ID = Guid.NewGuid().ToString();
            this.Message = message;
            this.DateTime = date;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Message ID</param>
        /// <param name="message">Messaggio</param>
        /// <param name="date">Data del reminder</param>
        public Reminder(string id, string message, DateTime date)
        {
            // The ID is taken as given, with no check for null, empty or duplicates.
            this.ID = id;
            this.Message = message;
            this.DateTime = date;
        }

        /// <summary>
        /// Copy this to destination
        /// </summary>
        /// <param name="reminder">The destination to copy to (must be an existing instance)</param>
        public void CopyTo(Reminder reminder)
        {
            // Unlike QRCode.CopyTo, this copies the ID too, so both instances end up sharing one
            // ID.
            reminder.ID = this.ID;
            reminder.Message = this.Message;
            reminder.DateTime = this.DateTime;
        }
    }
}
