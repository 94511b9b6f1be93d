/*
 * Declares JPEG resizing for byte arrays and for streams, taking a target width and height and a
 * quality that defaults to 100.
 */
using System.IO;
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface IResizeImage
    {
        Task<byte[]> ResizeImageToJpeg(byte[] imageData, float width, float height, int quality = 100);
        Task<Stream> ResizeImageToJpeg(Stream imageData, float width, float height, int quality = 100);
    }
}
