using System;
using System.IO;
using System.IO.Compression;

namespace SelraNia.Common.Utilities.Compressors
{
    /// <summary>
    /// The compression of the parts that clients stream and of stored attachment data: GZip.
    /// </summary>
    public class ABCompressor
    {
        public static readonly ABCompressor Instance = new ABCompressor();

        /// <summary>
        /// Whether the data begins with the GZip header.
        /// </summary>
        public bool IsCompressed(byte[] data)
        {
            return data != null && data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b;
        }

        public byte[] Decompress(byte[] data)
        {
            using (GZipStream input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
