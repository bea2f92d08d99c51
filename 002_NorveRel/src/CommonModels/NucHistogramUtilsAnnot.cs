using System;
using System.IO;
using Qualara.Common;
using NorveRel.Plate;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Histograms for annotations may be stored in the database. These are created using the Compress function, and decompressed with DecompressAnnotHistogram
    /// </summary>
    public static class NucHistogramUtilsAnnot
    {
        /// <summary>
        /// Compresses a histogram using the currently binsize (which must therefore be known).
        /// Note that the signs of the two histograms (+ & -) are different.
        /// </summary>
        /// <param name="histogram">histogram</param>
        /// <returns>compressed data about sense and antisense</returns>
        public static byte[] Compress(AnnotHistogram histogram)
        {
            // Decompressing cannot produce a bin size of zero or less for non-empty data, so one
            // must be known here before anything is written.
            if (histogram.BinSize <= 0)
                throw new ArgumentException("Bin size must be known", "histogram");

            var compressor = new NucHistogramCompressor();
            using (var memStream = new MemoryStream())
            {
                // The plus strand is written first and the minus strand directly after it in the
                // same stream. DecompressAnnotHistogram reads them back in that same order.
                compressor.Compress(memStream, histogram.BinSize, histogram.HistogramPlus);
                memStream.Flush();
                compressor.Compress(memStream, histogram.BinSize, histogram.HistogramMinus);
                memStream.Flush();
                memStream.Close();
                return memStream.ToArray();
            }
        }
        /// <summary>
        /// Uncompresses a histogram of sense and antisense counts; the bin size is read from the data
        /// </summary>
        /// <param name="bytes">Data that has been compressed</param>
        /// <returns>A histogram that maps start positions to counts for each strand</returns>
        public static AnnotHistogram DecompressAnnotHistogram(byte[] bytes)
        {
            var compressor = new NucHistogramCompressor();
            using (var memStream = new MemoryStream(bytes))
            {
                int binSize, binSizeMinus;
                var hist = compressor.Decompress(memStream, out binSize);
                // Each strand records its own bin size; an empty strand records 0, so the plus
                // strand's value is kept unless it is 0.
                var histMinus = compressor.Decompress(memStream, out binSizeMinus);
                return new AnnotHistogram { BinSize = binSize > 0 ? binSize : binSizeMinus, HistogramPlus = hist, HistogramMinus = histMinus };
            }
        }
    }
}
