/*
 * Declares one asynchronous scan that returns the QR code content as a string.
 */
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface IQRCode
    {
        Task<string> ScanQRCodeAsync();
    }
}
