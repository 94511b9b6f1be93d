/*
 * Declares asynchronous calls that open another app, or its camera, by package name.
 */
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface IOpenApp
    {
        Task OpenAppByPackageName(string appPackageName);
        Task OpenAppCameraByPackageName(string appPackageName);
    }
}
