using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Common
{
    /// <example>
    /// <code>
    /// var pairs = new[] {
    ///     new KeyValuePair&lt;long, string&gt;(1, "Hello World"),
    ///     new KeyValuePair&lt;long, string&gt;(2, "Hello"),
    ///     // A zero-terminated string must not contain any zeroes inside.
    ///     // If you need to store binary data, use the length-encoded string
    ///     // encoding and StringListCompressor.
    ///     new KeyValuePair&lt;long, string&gt;(3, "World")
    /// };
    /// using(var stream = new MemoryStream()) {
    ///     // Compress
    ///     Int64StringPairCompressor.Compress(stream, pairs);
    ///
    ///     // Decompress
    ///     stream.Seek(0, SeekOrigin.Begin);
    ///     var decompressed = Int64StringPairCompressor.Decompress(stream);
    ///     foreach(var kvp in decompressed) {
    ///         Console.WriteLine(kvp.Key + "\t" + kvp.Value);
    ///     }
    /// }
    /// </code>
    /// </example>
    public static class Int64StringPairCompressor
    {
        /// <summary>
        /// Compresses pairs of 64-bit signed integers and zero-terminated strings.
        /// </summary>
        /// <param name="outStream">A writable output stream.</param>
        public static void Compress([NotNull] Stream outStream, [NotNull] IEnumerable<KeyValuePair<long, string>> kvPairs)
        {
            // Keys and values are split into two lists so each column can be packed by its own
            // compressor.
            var keys = new List<long>();
            var values = new List<string>();
            foreach (var kvPair in kvPairs)
            {
                keys.Add(kvPair.Key);
                values.Add(kvPair.Value);
            }

            // The pair count goes first so the reader can check that the key and value sections
            // agree before pairing them up.
            outStream.WriteInt32(keys.Count);
            ListInt64Compressor.Compress(outStream, keys);
            // Passing false selects the zero-terminated string form, so a value must not contain a
            // zero character.
            StringListCompressor.Compress(outStream, values, false);
        }

        /// <summary>
        /// Decompresses pairs of 64-bit signed integers and zero-terminated strings that were previously
        /// compressed using <see cref="Compress"/>.
        /// </summary>
        /// <param name="inStream">A readable stream of compressed pairs.</param>
        /// <returns>A list of everything in the <see cref="KeyValuePair{TKey, TValue}"/> format.</returns>
        public static IEnumerable<KeyValuePair<long, string>> Decompress(
            [NotNull] Stream inStream)
        {
            // This count is the only link between the two sections, so it must be read before
            // either of them.
            var expectedElementsCount = inStream.ReadInt32();
            IList<long> keys = ListInt64Compressor.DecompressEnumerable<long>(inStream, expectedElementsCount)
                                                  .ToList();
            // If the key section holds fewer or more entries than the header says, the stream is
            // rejected before any pair is produced.
            if (keys.Count != expectedElementsCount)
            {
                throw new QualaraCompressionFormatException(
                    $"Expected keys count is {expectedElementsCount}, but got {keys.Count}");
            }

            var index = 0;
            // The method is an iterator, so nothing is read from the stream until the caller
            // starts enumerating, and the stream must stay open until then.
            foreach (var value in StringListCompressor.Decompress(inStream, out var expectedValuesCount))
            {
                // The value count is known only once the string decompressor has begun, so the
                // check runs on the first element.
                if ((index == 0) && (expectedElementsCount != expectedValuesCount))
                {
                    throw new QualaraCompressionFormatException(
                        $"Expected values count is {expectedElementsCount}, but decompressor going to read {expectedValuesCount}");
                }

                // Pairing relies on the earlier count checks, so keys[index] stays within range.
                yield return new KeyValuePair<long, string>(keys[index], value);

                index++;
            }
        }

        /// <summary>
        /// Uses <see cref="Compress" /> to compress the input and returns the result as a byte array.
        /// </summary>
        /// <param name="pairs">The 64-bit integers and strings to be compressed.</param>
        /// <returns>A byte array containing the compressed output.</returns>
        public static byte[] CompressBytes(IEnumerable<KeyValuePair<long, string>> pairs)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                Compress(outStream, pairs);
                // ToArray copies the whole buffer no matter where the position is, so the stream
                // does not need rewinding.
                outStream.Flush();
                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Decompresses the bytes produced by <see cref="CompressBytes" /> or
        /// <see cref="Compress" />.
        /// </summary>
        /// <param name="bytes">The bytes produced by <see cref="CompressBytes" /> or
        /// <see cref="Compress" />.</param>
        /// <returns>The decompressed data (as an enumerable).</returns>
        public static IEnumerable<KeyValuePair<long, string>> DecompressBytes(byte[] bytes)
        {
            // The returned enumerable is lazy, so reading happens only when the caller enumerates
            // it.
            return Decompress(new MemoryStream(bytes));
        }
    }
}
