/*
 * Declares an empty QRCodeGen class with only a default constructor.
 */
namespace NormeDor.Services
{
    using SkiaSharp;

    public class QRCodeGen
    {
        public QRCodeGen()
        {
        }
    }
}
