/*
 * Converts a Color whose channels run from 0 to 1 into #AARRGGBB, truncating each channel. Opaque
 * red (A=1, R=1, G=0, B=0) gives #FFFF0000.
 */
using Xamarin.Forms;

namespace NormeDor.Services
{
    internal static class ExtensionMethods
    {
        internal static string GetHexString(this Color aColor)
        {
            int alpha = (int)(aColor.A * 255);
            int red = (int)(aColor.R * 255);
            int green = (int)(aColor.G * 255);
            int blue = (int)(aColor.B * 255);

            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
        }
    }
}
