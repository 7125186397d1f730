/*
 * Turns text into a compact ASCII string and back; DecompressString undoes CompressString step by
 * step, so a round trip returns the same text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Markers.Persistency
{
    /// <summary>
    /// Packs text for the cloud store: UTF-8, gzip, base64.
    /// </summary>
    public static class StringCompressor
    {
        public static string CompressString(string text)
        {
            using (var packed = new MemoryStream())
            {
                using (var zip = new GZipStream(packed, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                // Read only after the gzip stream is disposed, since disposing writes its last
                // block; ToArray still works on the closed MemoryStream.
                return Convert.ToBase64String(packed.ToArray());
            }
        }

        public static string DecompressString(string compressedText)
        {
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
