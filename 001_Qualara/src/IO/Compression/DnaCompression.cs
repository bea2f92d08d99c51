/*
 * Byte-array helpers around the DNA stream encoder and decoder. Compress writes the input through
 * a DnaEncoder into a memory stream and returns the stream's bytes, Decompress reads them back
 * through a DnaDecoder, and the string variants convert to and from ASCII.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Qualara.IO.Compression
{
    public static class DnaCompression
    {
        private static byte[] Compress(byte[] uncompressedData, bool useV1)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The encoder must be disposed to flush data
                using (DnaEncoder compressor = new DnaEncoder(stream, true, useV1))
                {
                    compressor.WriteAscii(uncompressedData);
                }

                return stream.ToArray();
            }
        }

        private static byte[] Decompress(byte[] compressedData)
        {
            using (MemoryStream stream = new MemoryStream(compressedData))
            {
                DnaDecoder decompressor = new DnaDecoder(stream);
                // ReadAscii returns a single array, so a decoded length beyond Int32.MaxValue
                // cannot be represented and is rejected first.
                if (decompressor.Length > Int32.MaxValue)
                {
                    throw new OverflowException("length requested for decompression is too big");
                }

                return decompressor.ReadAscii(0, (int)decompressor.Length);
            }
        }

        public static byte[] Compress(byte[] uncompressedData, DnaCompressionType compressionType)
        {
            switch (compressionType)
            {
                case DnaCompressionType.SingleByte:
                    // SingleByte returns an unchanged copy of the input. CodecV1 passes true as
                    // the flag to DnaEncoder, and every other type passes false.
                    return uncompressedData.ToArray();
                case DnaCompressionType.CodecV1:
                    return Compress(uncompressedData, true);
                default:
                    return Compress(uncompressedData, false);
            }
        }

        public static byte[] Decompress(byte[] compressedData, DnaCompressionType compressionType)
        {
            // Only a type whose numeric value is zero bypasses the decoder; every other value
            // takes the same DnaDecoder path.
            if (compressionType == 0)
            {
                return compressedData.ToArray();
            }
            return Decompress(compressedData);
        }

        public static byte[] CompressString(string uncompressedData, DnaCompressionType compressionType)
        {
            return Compress(Encoding.ASCII.GetBytes(uncompressedData), compressionType);
        }

        public static string DecompressString(byte[] uncompressedData, DnaCompressionType compressionType)
        {
            return Encoding.ASCII.GetString(Decompress(uncompressedData, compressionType));
        }
    }
}
