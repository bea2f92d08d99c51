using System;
using System.IO;
using System.Runtime.CompilerServices;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;

namespace NorveRel.Sequence
{
    /// <summary>
    /// Compact per-genome histogram. Each byte cell covers Step nucleotides and holds either a GC
    /// count or an N count, and it is saved in a versioned binary format.
    /// </summary>
    public class GcHistogram
    {
        /// <summary>
        /// Result of GetPart. Non-negative entries are GC counts, and negative entries are minus
        /// the N count of a part dominated by N.
        /// </summary>
        public class GcHistogramPart
        {
            public int[] Histogram { get; set; }

            public int Start { get; set; }

            public int Step { get; set; }

            public int Count { get; set; }
        }

        /// <summary>
        /// Upper bound for Step. It also keeps a GC count of a full cell at or below 127, which is
        /// the boundary GetValuesFromHistogramCell uses to tell GC cells from N cells.
        /// </summary>
        public const byte MAX_STEP = 127;
        /// <summary>
        /// Kept below 100 so the poly-N threshold stays under a whole cell.
        /// </summary>
        public const int MAX_POLYN_PERC = 99;
        public const int DEFAULT_POLYN_PERC = 25; // 25%
        public const int DEFAULT_HIST_STEP = 100; // 100 nt (or bp).

        public const int STREAM_BUFFER_SIZE = 8 * 1024;

        /// <summary>
        /// Version 2 writes a 4-byte N count, 2 single bytes and 2 Int32 values, which is 14 bytes
        /// and fits within this size.
        /// </summary>
        public const int HEADER_MAX_SIZE = 32;

        /// <summary>
        /// 0 - obsolete, version Non-0 means GcHistogram is serialized in the new format.
        /// The format consists of a header that has fixed size,
        /// followed by variable size histogram.
        /// 1 - basic non-0 format
        /// 2 - with 32-bit (uint) nCount included.
        /// </summary>
        public const int LATEST_ENCODE_VERSION = 2;
        /// <summary>
        /// Readers compare against this value to decide whether the 4-byte N count comes before the
        /// rest of the header.
        /// </summary>
        public const int ENCODE_VERSION_WITH_TOTAL_N = 2;

        private static readonly EncoderDecoderLight<GcHistogram> encoderDecoder =
            new EncoderDecoderLight<GcHistogram>(LATEST_ENCODE_VERSION);

        /// <summary>
        /// Decoder for reading only the header. Its readers for versions 1 and 2 stop after
        /// MapLength and never touch the histogram array.
        /// </summary>
        private static readonly EncoderDecoderLight<GcHistogram> encoderDecoderEmptyInstance =
            new EncoderDecoderLight<GcHistogram>(LATEST_ENCODE_VERSION);

        // Here are legacy histogram params used till 17.5.2019
        private const byte V0_DEFAULT_STEP = 100;
        /// <summary>
        /// Version 0 streams carry no header, so these values are assumed for every version 0
        /// histogram.
        /// </summary>
        private const byte V0_DEFAULT_NPERC = 50;

        public byte PolyNPercentage { get; private set; }
        public int MapStart { get; private set; }
        public int MapLength { get; private set; }
        public byte[] Histogram { get; private set; }

        public byte Step 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return ast;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private set
            {
                ast = value;
            }
        }

        /// <summary>
        /// Rounds MapStart down to a multiple of Step, so cell 0 begins on the step grid. For
        /// example, MapStart 250 with Step 100 gives 200.
        /// </summary>
        public int HistogramStart
        {
            get
            {
                if (Step <= 0)
                    return MapStart;

                return (MapStart / Step) * Step;
            }
        }

        // This is potentially LAZY value. If flag HasExactTotalNCount = false
        // then this value may need to be calculated from population histogram.
        private uint nCount = uint.MaxValue;

        public uint TotalNCount
        {
            get
            {
                // uint.MaxValue marks "not computed yet", so a computed total of exactly
                // uint.MaxValue would be recomputed on every read.
                if (!HasExactTotalNCount && nCount == uint.MaxValue)
                    nCount = CalculateNCountFromCells();
                
                return nCount;
            }
            set
            {
                nCount = value;
                HasExactTotalNCount = true;
            }
        }

        /// <summary>
        /// Any assignment to TotalNCount sets this flag. The version 2 header reader and the
        /// builder both assign it.
        /// </summary>
        public bool HasExactTotalNCount { get; private set; } = false; // false for old format

        private byte ast;

        /// <summary>
        /// Version numbers are stored in the stream, so an existing registration must never be
        /// renumbered or removed. Versions 1 and 2 share their writers and readers, which branch on
        /// the version argument.
        /// </summary>
        static GcHistogram()
        {
            // 0
            encoderDecoder.Register(0, WriteToStreamV0, ReadFromStreamV0, null);
            // 1
            encoderDecoder.Register(1, WriteToStream, ReadFromStream, null);
            // 2
            // In version 2, added operator to save/load 32-bit (uint) nCount persistently along with the histogram
            encoderDecoder.Register(2, WriteToStream, ReadFromStream, null);

            // if we need to read header-only with version 0, we can initialize real default params
            encoderDecoderEmptyInstance.Register(0, null, (s, r, v) => InitOldVersionHeader(r), null);
            encoderDecoderEmptyInstance.Register(1, null, ReadHeaderFromStream, null);
            encoderDecoderEmptyInstance.Register(2, null, ReadHeaderFromStream, null);
        }

        /// <summary>
        /// Only cells that were written as N cells contribute. N bases inside GC cells were never
        /// stored, so this result can undercount.
        /// </summary>
        private uint CalculateNCountFromCells()
        {
            if (Histogram == null) return 0;

            var result = 0u;
            foreach (var gcHistCell in Histogram)
            {
                uint gcOfCell, nOfCell;
                GetValuesFromHistogramCell(gcHistCell, out gcOfCell, out nOfCell);
                result += nOfCell;
            }

            return result;
        }

        /// <summary>
        /// Cells 0 to 127 hold a GC count. Cells 128 and above hold 127 + N count, so 150 decodes
        /// as 23 N.
        /// </summary>
        public static void GetValuesFromHistogramCell(byte cell, out uint gcCount, out uint nCount)
        {
            if (cell <= 127)
            {
                gcCount = cell;
                nCount = 0;
            }
            else
            {
                // ignore max percentage exceeded in this method
                gcCount = 0;
                nCount = (uint)(cell - 127);
            }
        }

        /// <summary>
        /// Splits nucSpan into elementsCount parts of ceil(Length/elementsCount) nucleotides and
        /// resamples the cells into each part, weighting each cell by the fraction it overlaps.
        /// Step must be non-zero here.
        /// </summary>
        public GcHistogramPart GetPart(Interval nucSpan, int elementsCount, int polyNPercentage)
        {
            var histStart = HistogramStart;

            // Ceiling division. For example, a length of 1000 over 3 parts gives 334, so the last
            // part can extend past nucSpan.
            var partLen = nucSpan.Length / elementsCount +
                          (nucSpan.Length % elementsCount > 0 ? 1 : 0);
            var result = new int[elementsCount];

            for (var partIndex = 0; partIndex < elementsCount; partIndex++)
            {
                var partStart = partIndex * partLen + nucSpan.Start;
                var partEnd = partStart + partLen - 1;

                // Indexes are clamped to the array, so parts lying outside the histogram come out
                // as 0.
                var histIdxStart = Math.Max((partStart - histStart) / Step, 0);
                var histIdxEnd = Math.Min((partEnd - histStart) / Step, Histogram.Length - 1);

                var gcCount = 0;
                var nCount = 0;
                var spanCount = 0;

                for (var histIdx = histIdxStart; histIdx <= histIdxEnd; histIdx++)
                {
                    var segmentStart = Math.Max(histStart + histIdx * Step, partStart);
                    var segmentEnd = Math.Min(histStart + (histIdx + 1) * Step - 1, partEnd);
                    // Overlap as a fraction of one cell. For example, 30 overlapping nucleotides
                    // with Step 100 gives 0.3.
                    var segmentLength = (float)(segmentEnd - segmentStart + 1) / Step;

                    uint groupGC;
                    uint groupN;
                    GetValuesFromHistogramCell(Histogram[histIdx], out groupGC, out groupN);

                    // Each cell's contribution is truncated to an int separately, so totals can
                    // fall slightly below the exact weighted sum.
                    nCount += (int)(groupN * segmentLength);
                    gcCount += (int)(groupGC * segmentLength);
                    spanCount += (int)(Step * segmentLength);
                }

                // A part reports GC only when it has some GC and its N stays under polyNPercentage
                // percent of the covered span. Otherwise it reports minus the N count, which is 0
                // when it has neither.
                result[partIndex] = gcCount > 0 && nCount < (polyNPercentage * spanCount) / DEFAULT_HIST_STEP
                    ? gcCount
                    : -nCount;
            }

            return new GcHistogramPart
            {
                Start = nucSpan.Start,
                Step = partLen,
                Count = elementsCount,
                Histogram = result
            };
        }

        public static GcHistogram CreateFromSequence(string sequence, Interval mapSpan,
            int polyNPercentage = DEFAULT_POLYN_PERC, int histogramStep = DEFAULT_HIST_STEP)
        {
            // The builder takes its length from the sequence itself, so this check keeps mapSpan
            // and the data consistent.
            if (sequence == null || sequence.Length != mapSpan.Length)
                throw new ArgumentOutOfRangeException("Sequence is invalid or sequence length is not equal to map length");

            using (var collector = new GcHistogramBuilder(mapSpan.Start, polyNPercentage, histogramStep))
            {
                collector.AddSequenceChunk(sequence);
                return collector.BuildGcHistogram();
            }
        }

        public static GcHistogram CreateFromSequenceStream(Stream seqStream, Interval mapSpan,
            int polyNPercentage = DEFAULT_POLYN_PERC, int histogramStep = DEFAULT_HIST_STEP)
        {
            if (seqStream == null) throw new ArgumentNullException("seqStream");

            using (var collector = new GcHistogramBuilder(mapSpan.Start, polyNPercentage, histogramStep))
            {
                var buffer = new byte[STREAM_BUFFER_SIZE];

                while (true)
                {
                    var cnt = seqStream.Read(buffer, 0, STREAM_BUFFER_SIZE);

                    // Read returning 0 marks the end of the stream. The last cell may then be
                    // partial and is flushed by BuildGcHistogram.
                    if (cnt <= 0)
                        break;

                    collector.AddSequenceChunk(buffer, 0, cnt);
                }

                return collector.BuildGcHistogram();
            }
        }

        public static GcHistogram CreateFromSequenceChunks(
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Qualara.Common.Interval, string>> sequenceChunks, 
            Qualara.Common.Interval mapSpan, int polyNPercentage = 25, int histogramStep = 100)
        {
            using (var collector = new GcHistogramBuilder(mapSpan.Start, polyNPercentage, histogramStep))
            {
                var curExpectedPos = mapSpan.Start;
                foreach (var chunk in sequenceChunks)
                {
                    // Chunks must tile mapSpan exactly and in order. The builder only counts
                    // characters, so a gap or overlap would shift every later cell.
                    if (chunk.Key.Start != curExpectedPos)
                        throw new Exception("Sequence chunks are not consecutive");

                    if (chunk.Key.End > mapSpan.End)
                        throw new Exception("Sequence chunks overflow expected map span");

                    curExpectedPos = chunk.Key.End + 1;

                    collector.AddSequenceChunk(chunk.Value);
                }

                if (mapSpan.End != curExpectedPos - 1)
                    throw new Exception("Sequence chunks are incomplete (missing toward the map end)");

                return collector.BuildGcHistogram();
            }
        }

        public static GcHistogram CreateGcHistogram(Interval mapSpan, int polyNPercentage, int histogramStep,
            byte[] histogram)
        {
            // Both values are checked first because each one is narrowed to a byte below.
            ValidatePercentageAndStep(polyNPercentage, histogramStep);

            return new GcHistogram
            {
                PolyNPercentage = (byte) polyNPercentage,
                MapStart = mapSpan.Start,
                MapLength = mapSpan.Length,
                Step = (byte) histogramStep,
                Histogram = histogram
            };
        }

        public static void ValidatePercentageAndStep(int polyNPercentage, int histogramStep)
        {
            if (polyNPercentage < 1 || polyNPercentage > MAX_POLYN_PERC)
                throw new ArgumentOutOfRangeException(
                    string.Format("Poly-N percentage must be in 1-{0} range", MAX_POLYN_PERC));

            if (histogramStep < 1 || histogramStep > MAX_STEP)
                throw new ArgumentOutOfRangeException(string.Format("Histogram step must be in 1-{0} range",
                    MAX_STEP));
        }

        /// <summary>
        /// Attempts to create GcHistogram instance from a stream.
        /// </summary>
        /// <param name="stream">Input stream with the serialized instance.</param>
        /// <param name="lenient">If set to True, declines exception on the stream format error and returns null.</param>
        /// <returns></returns>
        public static GcHistogram CreateFromStream(Stream stream, bool lenient)
        {
            // Returns null when decoding fails and lenient is set.
            if (stream == null) return null;

            var result = new GcHistogram();
            return encoderDecoder.Decode(stream, result, lenient) ? result : null;
        }

        /// <summary>
        /// Reads the header only from GcHistogram serialized stream.
        /// Returns Null in the case of read failure.
        /// </summary>
        /// <param name="stream">Input stream to read from.</param>
        /// <param name="lenient">Do not throw exceptions when reading the stream fails due to format error.</param>
        /// <returns></returns>
        public static GcHistogram CreateHeaderOnlyFromStream(Stream stream, bool lenient)
        {
            if (stream == null) return null;

            var result = new GcHistogram();
            var success = encoderDecoderEmptyInstance.Decode(stream, result, lenient);

            // If decoding fails, the header falls back to the version 0 defaults, so this method
            // never returns null for a non-null stream.
            if (!success)
                InitOldVersionHeader(result);

            return result;
        }

        /// <summary>
        /// ALWAYS encodes with the latest encoding version!
        /// </summary>
        /// <param name="stream"></param>
        public void SaveToStream(Stream stream)
        {
            // Passing -1 asks the encoder for its latest version, which is 2.
            encoderDecoder.Encode(stream, this, -1);
        }

        /// <summary>
        /// Reads obsolete serialized version (version=0).
        /// This is the worst possible design. The distinct feature
        /// of obsolete-version GcHistogram is that these histograms
        /// did not have fixed-size header and they started
        /// right with the histogram array.
        /// This function is a part of EncoderDecoderLight
        /// pair for version 0. It descrilizes anotherwise
        /// serialized-and-lost parameters step, nPerc, mapStart, mapLength.
        /// These parameters must be defined elesewhere. Here they will always
        /// have default values.
        /// 
        /// Btw, version=0 is distinct because it always has 
        /// specific page-size/step and page/N threshold parameters
        /// which, previously, were globally specified in 
        /// source code without necessity to save them in
        /// each serialized histogram.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="result"></param>
        public static void ReadFromStreamV0(Stream stream, GcHistogram result, int version = 0)
        {
            if (stream == null) return;

            // The entire rest of the stream becomes the histogram, because version 0 has neither a
            // header nor a length prefix.
            InitOldVersionHeader(result);

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                result.Histogram = ms.ToArray();
            }
        }

        private static void InitOldVersionHeader(GcHistogram result)
        {
            result.Step = V0_DEFAULT_STEP;
            result.PolyNPercentage = V0_DEFAULT_NPERC;
            result.MapStart = 0;
            result.MapLength = 0;
        }


        /// <summary>
        /// Writes obsolete serialized version (version=0).
        /// This is the worst possible design. The distinct feature
        /// of obsolete-version GcHistogram is that these histograms
        /// did not have fixed-size header and they started
        /// right with the histogram array.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="source"></param>
        private static void WriteToStreamV0(Stream stream, GcHistogram source, int version)
        {
            stream.Write(source.Histogram, 0, source.Histogram.Length);
        }

        private static void ReadFromStream(Stream stream, GcHistogram result, int version)
        {
            ReadHeaderFromStream(stream, result, version);

            // A length prefix lets the reader stop at the end of the histogram without consuming
            // any data that follows it.
            var len = SerializationUtils.ReadInt32(stream);
            if (len < 0)
                throw new QualaraException("Histogram length is negative");

            // The initial capacity is capped, so a corrupt large length cannot preallocate a huge
            // buffer.
            using (var ms = new MemoryStream(Math.Min(len, STREAM_BUFFER_SIZE)))
            {
                var buffer = new byte[STREAM_BUFFER_SIZE];
                var remaining = len;

                while (remaining > 0)
                {
                    var cnt = stream.Read(buffer, 0, Math.Min(remaining, buffer.Length));

                    if (cnt <= 0)
                        break;

                    ms.Write(buffer, 0, cnt);
                    remaining -= cnt;
                }

                // A stream that ends early is rejected here rather than yielding a truncated
                // histogram.
                if (remaining > 0)
                    throw new QualaraException("Histogram data is shorter than its declared length");

                result.Histogram = ms.ToArray();
            }
        }

        private static void ReadHeaderFromStream(Stream stream, GcHistogram result, int version)
        {
            // This order must match WriteHeaderToStream exactly.
            if (version >= ENCODE_VERSION_WITH_TOTAL_N)
            {
                result.TotalNCount = SerializationUtils.ReadUInt32(stream);
            }

            result.PolyNPercentage = SerializationUtils.ReadByte(stream);
            result.Step = SerializationUtils.ReadByte(stream);
            result.MapStart = SerializationUtils.ReadInt32(stream);
            result.MapLength = SerializationUtils.ReadInt32(stream);
        }

        private static void WriteToStream(Stream stream, GcHistogram source, int version)
        {
            WriteHeaderToStream(stream, source, version);

            SerializationUtils.WriteInt32(stream, source.Histogram.Length);
            stream.Write(source.Histogram, 0, source.Histogram.Length);
        }

        private static void WriteHeaderToStream(Stream stream, GcHistogram source, int version)
        {
            // Reading TotalNCount may compute and cache it lazily when the count is not exact.
            if (version >= 2)
            {
                // added TotalNCount versus version 1
                SerializationUtils.WriteUInt32(stream, source.TotalNCount);
            }

            stream.WriteByte(source.PolyNPercentage);
            stream.WriteByte(source.Step);
            SerializationUtils.WriteInt32(stream, source.MapStart);
            SerializationUtils.WriteInt32(stream, source.MapLength);
        }
    }
}
