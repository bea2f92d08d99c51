using System;
using System.Collections.Generic;
using System.IO;
using Qualara.Common;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Provides methods to output a bit-compressed version of a histogram of nucleotides (or other aligned features)
    /// </summary>
    public class NucHistogramCompressor
    {
        private const int INT_BITS = 32;
        private const int BYTE_BITS = 8;

        public NucHistogramCompressor() { }

        /// <summary>
        /// Bins the points with a bin size of 1, so each key becomes its own bin, and writes the
        /// negated bin size as a flag. The points are therefore expected to be bin indices already,
        /// and Decompress returns those indices unscaled.
        /// </summary>
        public void CompressBins(Stream outputStream, Int32 binSize, IEnumerable<KeyValuePair<Int32, Int32>> points)
        {
            var bins = PutIntoBins(1, points);
            DoCompress(outputStream, -binSize, bins);
        }

        /// <summary>
        /// Compress the supplied points into bins
        /// </summary>
        /// <param name="outputStream">Stream where the data should be written</param>
        /// <param name="binSize">Size of each bin</param>
        /// <param name="points">Points to be binned</param>
        public void Compress(Stream outputStream, Int32 binSize, IEnumerable<KeyValuePair<Int32, Int32>> points)
        {
            // Each point is added to the bin numbered Key / binSize. With binSize 50, keys 0 to 49
            // go to bin 0 and keys 50 to 99 go to bin 1.
            var bins = PutIntoBins(binSize, points);
            DoCompress(outputStream, binSize, bins);
        }

        /// <summary>
        /// Read a histogram from inputstream. This data to have been written using Compress or CompressBins. The result is a dictionary
        /// mapping from position value to the count stored in that bin. The binsize is also returned.
        /// </summary>
        /// <param name="inputStream">The byte stream to be decoded</param>
        /// <param name="binSize">The bin size is returned here</param>
        /// <returns></returns>
        /// <example>
        /// If binsize is 50, points will contain 0 -> 237 means that start positions between 0 and 49 have a count of 237,
        /// 50 -> 121 means that start positions between 50 and 99 have a count of 121
        /// </example>
        public IDictionary<Int32, Int32> Decompress(Stream inputStream, out Int32 binSize)
        {
            Dictionary<Int32, Int32> histogram = new Dictionary<int, int>();
            using (var reader = new Qualara.Compression.QualaraInBitStream(inputStream, false))
            {
                // The first 32-bit field is the number of bins stored, counted from the first
                // nonzero bin through the last nonzero bin. Zero means nothing else follows for
                // this histogram.
                uint count = reader.ReadBits(INT_BITS);
                if (count > 0) //if the count is 0, means there is no counts for this organism
                {
                    int sign;
                    // A positive value means keys are bin index times bin size. A negative value
                    // comes from CompressBins, and then keys stay as raw bin indices.
                    binSize = (int)reader.ReadBits(INT_BITS);
                    if (binSize > 0)
                        sign = binSize;
                    else
                    { //this data is uncompressed
                        sign = 1;
                        binSize = -binSize;
                    }
                    // Every delta after the first bin is stored in this many bits and read back as
                    // signed.
                    byte bitsNeeded = (byte)reader.ReadBits(BYTE_BITS);
                    int index = (int)reader.ReadBits(INT_BITS);
                    int previousHistValue = (int)reader.ReadBits(INT_BITS);
                    // The first stored bin is written in full, and its key uses the same scaling
                    // as the later ones.
                    histogram[index * sign] = previousHistValue;
                    // Each following bin is the previous value plus a signed delta. Example: a
                    // first value of 5 with deltas +2 and -7 gives 7 and then 0. The zero bin is
                    // left out of the dictionary, but it still serves as the base for the next
                    // delta.
                    for (int i = index + 1; i < index + count; i++)
                    {
                        int bitDifference = reader.ReadBitsSigned(bitsNeeded);
                        int histValue = previousHistValue + bitDifference;
                        if (histValue != 0)
                            histogram[i * sign] = histValue;
                        previousHistValue = histValue;
                    }
                    return histogram;
                }
                else
                    binSize = 0;

            }
            return histogram;
        }

        /// <summary>
        /// Always returns a contiguous list starting at bin 0, with unfilled bins set to 0. Keys
        /// are divided with integer division, so a negative key falls into bin 0 together with
        /// small positive keys. Values that land in the same bin are added together.
        /// </summary>
        List<int> PutIntoBins(int binSize, IEnumerable<KeyValuePair<int, int>> points)
        {
            var bins = new List<int>();
            foreach (var p in points)
            {
                int bin = p.Key / binSize;
                while (bins.Count <= bin)
                { // Don't leave gaps in bins array
                    bins.Add(0);
                }
                bins[bin] += p.Value;
            }
            return bins;
        }

        /// <summary>
        /// Layout: count(32), binSize(32), bitsNeeded(8), first index(32), first value(32), then
        /// count-1 deltas of bitsNeeded bits each. Decompress must read the fields in exactly this
        /// order.
        /// </summary>
        void DoCompress(Stream outputStream, int binSize, IList<int> bins)
        {
            using (var writer = new Qualara.Compression.QualaraOutBitStream(outputStream, false))
            {
                // Skip over empty bits at the start and end, and store how many bits were ommitted
                if (bins.Count == 0)
                {
                    writer.WriteBits(0, INT_BITS); //we indicate there is no counts with count 0.
                    return;
                }
                // The start defaults to the last bin and the end to bin 0. If no bin is positive,
                // the end stays below the start, and the else branch writes a zero count.
                int binOffset = bins.Count - 1;
                int binEndOffset = 0;
                for (int i = 0; i < bins.Count; i++)
                {
                    if (bins[i] > 0)
                    {
                        binOffset = i;
                        break;
                    }
                }
                for (int i = bins.Count - 1; i >= binOffset; i--)
                {
                    if (bins[i] > 0)
                    {
                        binEndOffset = i;
                        break;
                    }
                }

                // The deltas are measured only over the trimmed range, so the bit width is never
                // widened by leading or trailing zero bins.
                var deltaBitDistribution = new Qualara.Statistics.DeltaBitDistribution(true, true);
                for (int i = binOffset; i <= binEndOffset; i++)
                {
                    deltaBitDistribution.AddPoint(bins[i]);
                }
                if (binEndOffset >= binOffset)
                {
                    // The count covers the range from the first positive bin to the last positive
                    // bin, inclusive. Example: bins [0,3,0,4,0] give offset 1, end 3 and count 3.
                    writer.WriteBits(binEndOffset - binOffset + 1, INT_BITS);
                    // If this is an unsigned (already compressed) bin,
                    // write out the negated bin size.
                    writer.WriteBits(binSize, INT_BITS);
                    var bitsNeeded = deltaBitDistribution.GetMaximumBits();
                    writer.WriteBits(bitsNeeded, BYTE_BITS);
                    // The offset is stored so that the decoder can restore the original bin
                    // indices after the leading empty bins were skipped.
                    writer.WriteBits(binOffset, INT_BITS);

                    var previousOutput = bins[binOffset];
                    writer.WriteBits(previousOutput, INT_BITS);

                    for (int i = binOffset + 1; i <= binEndOffset; i++)
                    {
                        int nextOut = bins[i];
                        writer.WriteBits(nextOut - previousOutput, bitsNeeded);
                        previousOutput = nextOut;
                    }
                }
                else
                {
                    writer.WriteBits(0, INT_BITS); //we indicate there is no counts with count 0.
                }
            }
        }
    }

    /// <summary>
    /// Static utility methods to manage compression and decompression of histograms
    /// </summary>
    public static class NucHistogramUtils
    {
        /// <summary>
        /// Compresses a nucleotide histogram.
        /// </summary>
        /// <param name="points">Points in the histogram (where key=start position and value=count)</param>
        /// <returns>Bytes containing the compressed data</returns>
        public static byte[] Compress(Int32 binSize, IEnumerable<KeyValuePair<Int32, Int32>> points)
        {
            using (var memStream = new MemoryStream())
            {
                var compressor = new NucHistogramCompressor();
                compressor.Compress(memStream, binSize, points);
                // ToArray still works after Close on a MemoryStream. Closing here means the buffer
                // is read only after the compressor's using block has finished writing.
                memStream.Close();
                return memStream.ToArray();
            }
        }
        /// <summary>
        /// Compresses a nucleotide histogram.
        /// </summary>
        /// <param name="points">Points in the histogram (where key=start position and value=count)</param>
        /// <returns>Bytes containing the compressed data</returns>
        public static byte[] CompressBins(Int32 binSize, IEnumerable<KeyValuePair<Int32, Int32>> points)
        {
            using (var memStream = new MemoryStream())
            {
                var compressor = new NucHistogramCompressor();
                compressor.CompressBins(memStream, binSize, points);
                memStream.Close();
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Decompresses a nucleotide histogram that was stored using the Compress method.
        /// </summary>
        /// <param name="bytes">Bytes containing the compressed data</param>
        /// <returns>Points in the histogram (where key=start position and value=count)</returns>
        public static IDictionary<Int32, Int32> Decompress(byte[] bytes, out int binSize)
        {
            using (var memStream = new MemoryStream(bytes))
            {
                var compressor = new NucHistogramCompressor();
                return compressor.Decompress(memStream, out binSize);
            }
        }
    }
}
