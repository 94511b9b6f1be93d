/*
 * Declares an asynchronous store of T items; add, update and remove report success as a bool, and
 * listing can force a refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface IStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> RemoveItemAsync(T item);
        Task GetItemAsync(T item);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
