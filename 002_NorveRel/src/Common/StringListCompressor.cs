using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Common
{
    /// <summary>
    /// Packs a string sequence as a table of distinct values followed by a list of indexes into
    /// that table. For example, ["a","b","a"] is written as 2, "a", "b", then 3 and the indexes
    /// 0,1,0.
    /// </summary>
    public static class StringListCompressor
    {
        /// <summary>
        /// Sentinel for the out count of Decompress. It is left in place only when reading fails
        /// before the element count is read.
        /// </summary>
        public const int UNKNOWN_COUNT = -1;

        /// <summary>
        /// Compresses the specified <see cref="IEnumerable{String}"/>.
        /// </summary>
        /// <param name="outStream"><see cref="Stream"/> to write the serialized data.</param>
        /// <param name="stringList">The <see cref="IEnumerable{String}"/> to compress.</param>
        /// <param name="replaceNullWithEmptyString">If true, will replace null entries in stringList with empty string, otherwise nulls are OK</param>
        public static void Compress([NotNull] Stream outStream, [NotNull] IEnumerable<string> stringList,
                                    bool replaceNullWithEmptyString = false)
        {
            // Collect distinct string values
            var distinctValues = new List<string>();
            // Map string value => index in distinctValues list. Used only to detect duplicates
            var mapValueToIndex = new Dictionary<string, int>();

            var blockBuilder = new List<int>();

            // The input is enumerated exactly once, so a lazy or one-shot sequence can be passed.
            foreach (var val in stringList)
            {
                var value = val;
                // A null entry throws ArgumentException unless replaceNullWithEmptyString is true.
                // A Dictionary key cannot be null.
                if (value == null)
                {
                    // With replacement on, null and "" share one table slot, so a round trip turns
                    // every null into "".
                    if (replaceNullWithEmptyString)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"The list of strings may not contain null values, unless {nameof(replaceNullWithEmptyString)} is set to true");
                    }
                }

                int index;
                // Indexes are given out in order of first occurrence, so the table order follows
                // the input order.
                if (!mapValueToIndex.TryGetValue(value, out index))
                {
                    // First occurrence of value -> assign index 
                    index = distinctValues.Count;

                    distinctValues.Add(value);
                    mapValueToIndex.Add(value, index);
                }

                // Append position in list of distinct string values
                blockBuilder.Add(index);
            }

            // We have our block of ints that represent positions in the 'distinctValues' list
            // Write distinct values, then compress the list of indexes
            SerializationUtils.WriteInt32(outStream, distinctValues.Count);

            foreach (var stringValue in distinctValues)
            {
                SerializationUtils.WriteString(outStream, stringValue);
            }

            // The element count is written before the indexes. Decompress reads it back and passes
            // it to the index decoder.
            SerializationUtils.WriteInt32(outStream, blockBuilder.Count);

            ListInt64Compressor.Compress(outStream, blockBuilder);
        }

        /// <summary>
        /// Decompresses the specified <paramref name="inStream"/> and produces <see cref="IEnumerable{String}"/>.
        /// Decompression is lazy (using iterator pattern) and does not read the whole <paramref name="inStream"/>
        /// before returning enumerable (except what is used to initialize the enumerable).
        /// </summary>
        /// <param name="inStream">The <see cref="Stream"/> to read.</param>
        /// <param name="expectedElementsCount">If is not <see cref="UNKNOWN_COUNT"/>, will be set to expected elements count.</param>
        /// <returns>Enumerable of strings.</returns>
        public static IEnumerable<string> Decompress([NotNull] Stream inStream, out int expectedElementsCount)
        {
            // The sentinel is set first because an out parameter must be assigned before any read
            // can throw.
            expectedElementsCount = UNKNOWN_COUNT;
            // Read distinct strings 
            var distinctCount = SerializationUtils.ReadInt32(inStream);
            // Reading distinctCount and the string table happens eagerly, when Decompress is
            // called, not when the result is enumerated.
            var stringValues = new string[distinctCount];
            for (int i = 0; i < distinctCount; ++i)
            {
                stringValues[i] = SerializationUtils.ReadString(inStream);
            }
            // Lastly, read the count of encoded element
            expectedElementsCount = SerializationUtils.ReadInt32(inStream);
            // The index list is read lazily. The stream must stay open and unmoved until the
            // enumeration finishes, and the sequence can be enumerated only once.
            return DoDecompress(inStream, stringValues, expectedElementsCount);
        }

        /// <summary>
        /// CompressBytes always uses the default replaceNullWithEmptyString = false, so a null
        /// entry throws.
        /// </summary>
        public static byte[] CompressBytes(IEnumerable<string> stringList)
        {
            using (var outStream = new MemoryStream())
            {
                Compress(outStream, stringList);

                outStream.Flush();

                return outStream.ToArray();
            }
        }

        public static IEnumerable<string> DecompressBytes(byte[] bytes, out int expectedElementsCount)
        {
            // The MemoryStream is not disposed here, because the lazy enumeration still reads from
            // it after this returns.
            return Decompress(new MemoryStream(bytes), out expectedElementsCount);
        }

        private static IEnumerable<string> DoDecompress([NotNull] Stream inStream, string[] stringValues, int expectedElementsCount)
        {
            foreach (var index in ListInt64Compressor.DecompressEnumerable<int>(inStream, expectedElementsCount))
            {
                // Each index must lie within the table. An out-of-range index throws
                // IndexOutOfRangeException during enumeration.
                yield return stringValues[index];
            }
        }
    }

}
