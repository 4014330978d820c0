using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Assets._Others.Tools
{
    /// <summary>
    /// The content server sends the init data packed as text: the UTF-8 JSON gzipped, then
    /// Base64-encoded, so it survives a text download and a string preference.
    /// </summary>
    public static class CompressionHelper
    {
        public static string Decompress(string packed)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(packed)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
