/*
 * Declares a single call that closes the running application.
 */
namespace NormeDor.Services.Interfaces
{
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
