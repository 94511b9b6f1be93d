using NormeDor.Models;
using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    /// <summary>
    /// Archivio locale dei medicinali, popolato al primo avvio dal file medicinali.txt incluso nell'App
    /// </summary>
    public class MedicineDatabase
    {
        private readonly SQLiteAsyncConnection database;

        public MedicineDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<MedicinaClass>().Wait();
            if (database.Table<MedicinaClass>().CountAsync().Result == 0)
            {
                using (var reader = new StreamReader(typeof(MedicineDatabase).Assembly.GetManifestResourceStream("NormeDor.medicinali.txt")))
                {
                    var meds = reader.ReadToEnd().Split('\n').Select((x) => x.Trim()).Where((x) => x.Length > 0);
                    database.InsertAllAsync(meds.Select((x) => new MedicinaClass { Name = x })).Wait();
                }
            }
        }

        public Task<List<MedicinaClass>> Get()
        {
            return database.Table<MedicinaClass>().OrderBy((x) => x.Name).ToListAsync();
        }

        public Task<List<MedicinaClass>> SearchByName(string text)
        {
            return database.QueryAsync<MedicinaClass>("SELECT * FROM MedicinaClass WHERE Name LIKE ? ORDER BY Name", "%" + text + "%");
        }
    }

    public static class ObservableCollectionExtensions
    {
        public static void Replace<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (T item in items)
                collection.Add(item);
        }
    }
}
