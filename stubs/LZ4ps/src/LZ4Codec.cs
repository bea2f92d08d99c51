// Stand-in for lz4net's LZ4ps.LZ4Codec, which no registry here serves: raw LZ4 blocks, made and
// read by the served K4os.Compression.LZ4.
using System;
using K4os.Compression.LZ4;

namespace LZ4ps
{
    public static class LZ4Codec
    {
        public static byte[] Encode32(byte[] input, int inputOffset, int inputLength)
        {
            return Encode(input, inputOffset, inputLength, LZ4Level.L00_FAST);
        }

        public static byte[] Encode32HC(byte[] input, int inputOffset, int inputLength)
        {
            return Encode(input, inputOffset, inputLength, LZ4Level.L09_HC);
        }

        private static byte[] Encode(byte[] input, int inputOffset, int inputLength, LZ4Level level)
        {
            var output = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength)];
            var length = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, 0, output.Length, level);
            Array.Resize(ref output, length);
            return output;
        }

        /// <summary>
        /// Decodes a block into output and returns the number of bytes written; with
        /// knownOutputLength, anything other than outputLength bytes is an error.
        /// </summary>
        public static int Decode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
        {
            var length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
            if (length < 0 || (knownOutputLength && length != outputLength))
                throw new ArgumentException("LZ4 block is corrupt");
            return length;
        }
    }
}
