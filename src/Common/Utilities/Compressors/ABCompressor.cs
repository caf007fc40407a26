using System;

namespace SelraNia.Common.Utilities.Compressors
{
    /// <summary>
    /// The compression of the parts that clients stream and of stored attachment data.
    /// </summary>
    public class ABCompressor
    {
        public static readonly ABCompressor Instance = new ABCompressor();

        public bool IsCompressed(byte[] data) => throw new NotImplementedException();

        public byte[] Decompress(byte[] data) => throw new NotImplementedException();
    }
}
