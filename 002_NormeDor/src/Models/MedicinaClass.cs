using SQLite;

namespace NormeDor.Models
{
    /// <summary>
    /// Medicinale dell'archivio locale
    /// </summary>
    public class MedicinaClass
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
