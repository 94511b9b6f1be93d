using System;
using System.Text.Json.Serialization;

namespace NormeDor.Models
{
    /// <summary>
    /// Questa è la classe per la gestione del QRCode dell'utente.
    /// Possiamo memorizzare quando lo abbiamo creato e che dati memorizza
    /// </summary>
    public class QRCode
    {
        #region CLASS_VARIABLES

        /// <summary>
        /// Every instance gets this same ID, so ID never tells instances apart.
        /// </summary>
        private const string UNIQUEID = "Unique";
        public string ID { get; set; } = String.Empty;
        public DateTime CreationDateTime { get; set; } = DateTime.MinValue;
        public string QRData { get; set; } = string.Empty;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public QRCode()
        {
            this.ID = UNIQUEID;
            // Date only, midnight today. This makes IsValid's creation check pass for any new
            // instance.
            this.CreationDateTime = DateTime.Today;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="QRData"></param>
        public QRCode(string QRData) : this()
        {
            this.QRData = QRData;
        }
    
        /// <summary>
        /// Method to check validity
        /// </summary>
        /// <returns>true or false depending on validity checks</returns>
        public bool IsValid()
        {
            // Valid only when a creation time is set and QRData has non-whitespace text, so new
            // QRCode() with no data is invalid.
            return (this.CreationDateTime > DateTime.MinValue && !String.IsNullOrWhiteSpace(this.QRData));
        }

        /// <summary>
        /// Copy this to destination
        /// </summary>
        /// <param name="destination">The destination to copy to (must be an existing instance)</param>
        public void CopyTo(QRCode destination)
        {
            // ID is not copied, so the destination keeps its own. A null destination throws.
            destination.CreationDateTime = this.CreationDateTime;
            destination.QRData = this.QRData;
        }
    }
}
