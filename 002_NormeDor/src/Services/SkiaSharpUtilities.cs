/*
 * Decodes image bytes, given either as raw binary or as base64 text, and re-encodes them as PNG in
 * a new stream. ToPngStream goes through an SKImage into a rewound MemoryStream. ToStream encodes
 * the SKBitmap into a Skia memory stream and returns a copy of its data. In both, IsBase64String
 * picks the branch, and any exception makes the method return null instead of a stream.
 */
using System;
using System.IO;
using SkiaSharp;
namespace NormeDor.Services
{
    /// <summary>
    /// makes easy to encode streams
    /// </summary>
    static class SkiaSharpUtilities
    {
        /// <summary>
        /// Converte uno stream in un formato utilizzabile come sorgente da un oggetto Image
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        internal static Stream ToPngStream(this Stream stream)
        {
            // Created before the try so the catch can dispose it; on success the caller owns the
            // returned stream.
            Stream dest = new MemoryStream();
            try
            {
                // The whole payload is read as UTF-8 text only to test whether it is base64 text
                // rather than binary image data.
                string str = System.Text.Encoding.UTF8.GetString(stream.StreamToBytes());
                if (IsBase64String(str))
                {                    
                    // Base64 text is decoded to bytes first, then decoded by Skia as a bitmap and
                    // re-encoded as PNG into dest.
                    SKImage.FromBitmap(SKBitmap.Decode(Convert.FromBase64String(str)))
                        .Encode(SKEncodedImageFormat.Png, quality: 100)
                        .SaveTo(dest);                    
                }
                else
                {
                    SKImage.FromBitmap(SKBitmap.Decode(stream.StreamToBytes()))
                        .Encode(SKEncodedImageFormat.Png, 100)
                        .SaveTo(dest);
                }
                // SaveTo leaves the position at the end, so without rewinding a reader of the
                // returned stream would get no bytes.
                dest.Position = 0;
            }
            catch
            {
                // Any failure, for example bytes Skia cannot decode, disposes the partial stream
                // so the method yields null rather than a half-written PNG.
                dest.Dispose();
                dest = null;
            }

            return dest;
        }

        /// <summary>
        /// Converte uno stream standard in png
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        internal static Stream ToStream(this Stream stream)
        {
            try
            {
                // Collects the encoded PNG in Skia-managed memory; it is disposed when the block
                // ends, even on the return path.
                using (var ms = new SKDynamicMemoryWStream())
                {
                    string str = System.Text.Encoding.UTF8.GetString(stream.StreamToBytes());
                    if (IsBase64String(str))
                    {
                        SKBitmap.Decode(Convert.FromBase64String(str))
                            .Encode(ms, SKEncodedImageFormat.Png, quality: 100);
                    }
                    else
                    {
                        SKBitmap.Decode(stream.StreamToBytes())
                             .Encode(ms, SKEncodedImageFormat.Png, 100);
                    }
                    // CopyToData copies the bytes into a separate SKData, so the returned stream
                    // stays readable after ms is disposed.
                    return ms.CopyToData().AsStream();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decided by attempting a full decode: "abcd" returns true, while "abc!" returns false
        /// because '!' is outside the base64 alphabet. Only FormatException is caught.
        /// </summary>
        internal static bool IsBase64String(this string text)
        {
            try
            {
                Convert.FromBase64String(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        
        
    }
}
