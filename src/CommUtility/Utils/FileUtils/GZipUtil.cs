/*
 * Compresses a byte array in memory with gzip and returns the compressed bytes as a new array.
 */
using System.IO.Compression;
using System.IO;
using System.Linq;

namespace CommUtility.Utils.FileUtils
{
    public class GZipUtil
    {
        public static byte[] Compress(byte[] rawData)
        {
            var m = new MemoryStream();
            var gzstream = new GZipStream(m, CompressionMode.Compress, true);
            gzstream.Write(rawData, 0, rawData.Length);
            // Closing the gzip stream writes its final block; the true flag passed above leaves m
            // open, so ToArray still works afterwards.
            gzstream.Close();
            return m.ToArray();
        }
    }
}
