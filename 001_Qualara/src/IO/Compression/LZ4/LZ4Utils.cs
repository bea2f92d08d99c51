using K4os.Compression.LZ4;

namespace Qualara.IO.Compression.LZ4
{
    /// <summary>
    /// LZ4 compression of whole byte arrays; the compressed form carries its own length.
    /// </summary>
    public static class LZ4Utils
    {
        public static byte[] CompressLZ4(byte[] data)
        {
            return LZ4Pickler.Pickle(data);
        }

        public static byte[] DecompressLZ4(byte[] data)
        {
            return data.Length == 0 ? new byte[0] : LZ4Pickler.Unpickle(data);
        }

        /// <summary>
        /// Decompresses the compressed bytes that start at <paramref name="offset"/> and run to the end.
        /// </summary>
        public static byte[] DecompressLZ4(byte[] data, int offset)
        {
            return data.Length == offset ? new byte[0] : LZ4Pickler.Unpickle(data, offset, data.Length - offset);
        }
    }
}
