/*
 * Accumulates a GC histogram from sequence bytes fed in one or more chunks. Each byte is
 * classified through a 256-entry table and counted into per-cell G/C and N counters. Each time a
 * full step of positions has been seen, the counters are packed into one byte on a memory stream.
 * BuildGcHistogram flushes the partial last cell and wraps the bytes and settings in a
 * GcHistogram; after that, further chunks are refused.
 */
using System;
using System.IO;
using NorveRel.Sequence;

namespace NorveRel.Sequence
{
    public class GcHistogramBuilder : IDisposable
    {
        private byte gcCount;
        private byte nCount;

        private int indexWithinStep;
        private int mapStart;
        private int mapLength;
        private int polyNPercentage;
        private int histogramStep;

        private MemoryStream histogramStream;
        private bool isBuilt;
        private uint totalNCount;

        public GcHistogramBuilder(int mapStart, int polyNPercentage = GcHistogram.DEFAULT_POLYN_PERC, 
            int histogramStep = GcHistogram.DEFAULT_HIST_STEP)
        {
            GcHistogram.ValidatePercentageAndStep(polyNPercentage, histogramStep);

            this.mapStart = mapStart;
            // Starting at the offset of mapStart inside its step puts cell boundaries on multiples
            // of the step, so the first cell is shorter: mapStart 250 with step 100 closes the
            // first cell after 50 bytes, covering 250..299.
            this.indexWithinStep = mapStart % histogramStep;
            this.polyNPercentage = polyNPercentage;
            this.histogramStep = histogramStep;
            this.histogramStream = new MemoryStream();
            this.mapLength = 0;
        }

        public void Dispose()
        {
            this.histogramStream.Dispose();
        }

        public void AddSequenceChunk(string sequenceChunk)
        {
            if (this.isBuilt)
                throw new Qualara.Exceptions.QualaraException("Histogram is already built");

            foreach (char c in sequenceChunk)
                CollectSequenceByte((byte)c);

            this.mapLength += sequenceChunk.Length;
        }

        public void AddSequenceChunk(byte[] sequenceChunkBytes, int offset, int length)
        {
            if (this.isBuilt)
                throw new Qualara.Exceptions.QualaraException("Histogram is already built");

            if (offset < 0 || length < 0)
                throw new ArgumentException("offset and/or length is <= 0");

            if (offset + length > sequenceChunkBytes.Length)
                throw new ArgumentException("offset and length must be withing buffer");

            for (int i = 0; i < length; i++)
            {
                CollectSequenceByte(sequenceChunkBytes[offset + i]);
            }

            this.mapLength += length;
        }

        public GcHistogram BuildGcHistogram()
        {
            // Emits the trailing partial cell; when the data ends exactly on a step boundary the
            // counter is already 0 and nothing extra is written.
            if (this.indexWithinStep > 0)
                this.histogramStream.WriteByte(CalculateHistogramCellValue());

            var histogram = this.histogramStream.ToArray();
            var result = GcHistogram.CreateGcHistogram(
                new Qualara.Common.Interval(this.mapStart, this.mapStart + this.mapLength - 1), 
                this.polyNPercentage, 
                this.histogramStep, 
                histogram);

            // The total counts every N byte seen, including those in cells stored as G/C counts
            // because they stayed under the poly-N threshold; setting it also marks the count as
            // exact.
            result.TotalNCount = totalNCount;

            this.isBuilt = true;

            return result;
        }

        private void CollectSequenceByte(byte b)
        {
            // Bytes other than G, C and N in either case map to 0 (UNKNOWN) and only advance the
            // position within the step.
            byte ind = GCTable[b];

            if (ind == (byte) LETTER_INDICATOR.GC_INDICATOR)
                ++this.gcCount;
            else if (ind == (byte) LETTER_INDICATOR.N_INDICATOR)
            {
                ++this.nCount;
                ++totalNCount;
            }

            ++this.indexWithinStep;

            if (this.indexWithinStep == this.histogramStep)
            {
                this.histogramStream.WriteByte(CalculateHistogramCellValue());
                this.gcCount = 0;
                this.nCount = 0;
                this.indexWithinStep = 0;
            }
        }

        private byte CalculateHistogramCellValue()
        {
            // The threshold uses integer division, so 25% with step 100 needs at least 25 N bytes.
            // N-rich cells are stored as 127 plus the N count (at most 254, since the step is at
            // most 127); other cells store the G/C count, which stays within 0..127.
            if (this.nCount >= (this.polyNPercentage * histogramStep) / 100)
            {
                return (byte) (127 + this.nCount);
            }

            return this.gcCount;
        }

        private enum LETTER_INDICATOR : byte
        {
            UNKNOWN,
            GC_INDICATOR,
            N_INDICATOR
        }

        static GcHistogramBuilder()
        {
            GCTable = new byte[256];

            GCTable['G'] =
                GCTable['g'] =
                    GCTable['C'] =
                        GCTable['c'] = (byte) LETTER_INDICATOR.GC_INDICATOR;

            GCTable['N'] =
                GCTable['n'] = (byte) LETTER_INDICATOR.N_INDICATOR;
        }

        private static byte[] GCTable;
    }
}
