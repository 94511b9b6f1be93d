/*
 * Declares short and long on-screen alerts that each show a message.
 */
namespace NormeDor.Services.Interfaces
{
    public interface IToast
    {
        void ShortAlert(string message);

        void LongAlert(string message);
    }
}
