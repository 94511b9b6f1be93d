/*
 * Declares an asynchronous call that clears all stored cookies.
 */
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface ICookiesManager
    {
        Task ClearAllCookies();
    }
}
