using Qualara.Common.ByteString;
using Qualara.IO;
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace NorveRel.VCF
{

    /// <summary>
    /// A compression for SNPs and an algorithm to extract a sample of SNPs from a VCF line
    /// </summary>
    public static class VcfCompression
    {
        public const int SNP_SAMPLING_COUNT = 10000;
        public const int SNP_SAMPLING_MILESTONE = 1000;
        /// <summary>
        /// Little-endian bytes of -1, so the marker on the wire is 0xFF 0xFF.
        /// </summary>
        public static readonly byte[] FULL_MARKER_BYTES = BitConverter.GetBytes(FULL_MARKER);

        /// <summary>
        /// 128 is read back as -128 when taken as an sbyte, so a coverage delta of -128 cannot be
        /// written without being taken as the end of a chunk.
        /// </summary>
        public const int END_OF_CHUNK = 128; // use a positive value to cross with negative values when writing coverage
        public const float LOG_BASE = 1.2f;
        
        private const short FULL_MARKER = -1;

        /// <summary>
        /// The SNPs are compressed in blocks whose SNPs span a maximum of 64000 positions
        /// In summary:
        /// 
        /// For each block:
        /// Start position of the block in blocks of 64000: 2 bytes, e.g. 1 means from position 64000 to 128000, 2 means from position 128000 to 192000
        /// Number of SNPs in this block: 2 bytes
        /// Compressed SNPs: 3 bytes each (1 byte for the base and 2 bytes for the position relative to the previous SNP). 
        /// </summary>
        /// <param name="outputStream"></param>
        /// <param name="snps"></param>
        public static void WriteSnps(Stream outputStream, IList<SnpModelSlim> snps)
        {
            int currentBlockCode = 0;
            int currentBlockStart = 0;
            // Blocks are aligned to multiples of 64000; a SNP at 130500 falls in block code 2,
            // which starts at 128000.
            int currentBlockEnd = Snps.SNP_BIN_SIZE;
            List<SnpModelSlim> currentBlockSnps = new List<SnpModelSlim>();

            foreach (var snp in snps) {
                
                // Assumes SNPs arrive sorted by position; a smaller position after a larger one
                // stays in the current block and gives a negative delta.
                if (snp.Pos >= currentBlockEnd)
                {
                    if (currentBlockSnps.Count > 0)
                    {
                        // Only the low 2 bytes of the block code are kept, so positions from 65536
                        // * 64000 upward lose their block number.
                        outputStream.Write(BitConverter.GetBytes(currentBlockCode), 0, 2);
                        outputStream.Write(BitConverter.GetBytes((ushort)currentBlockSnps.Count), 0, 2);
                        int lastModelPos = currentBlockStart;
                        foreach (var vcfModel in currentBlockSnps)
                        {
                            outputStream.WriteByte(vcfModel.NucByte);
                            // The delta is counted from the block start for the first SNP and from
                            // the previous SNP after that, and always stays under 64000, so it
                            // fits in 2 bytes read back as unsigned.
                            outputStream.Write(BitConverter.GetBytes((short)(vcfModel.Pos - lastModelPos)), 0, 2);
                            lastModelPos = vcfModel.Pos;
                        }
                        currentBlockSnps.Clear();
                    }
                    // Empty blocks between SNPs are skipped rather than written out.
                    currentBlockCode = snp.Pos / Snps.SNP_BIN_SIZE;
                    currentBlockStart = currentBlockCode * Snps.SNP_BIN_SIZE;
                    currentBlockEnd = currentBlockStart + Snps.SNP_BIN_SIZE;
                }
                currentBlockSnps.Add(snp);
            }

            // Last block
            if (currentBlockSnps.Count > 0)
            {
                outputStream.Write(BitConverter.GetBytes(currentBlockCode), 0, 2);
                outputStream.Write(BitConverter.GetBytes((ushort)currentBlockSnps.Count), 0, 2);
                int lastModelPos = currentBlockCode * Snps.SNP_BIN_SIZE;
                foreach (var vcfModel in currentBlockSnps)
                {
                    outputStream.WriteByte(vcfModel.NucByte);
                    outputStream.Write(BitConverter.GetBytes((short)(vcfModel.Pos - lastModelPos)), 0, 2);
                    lastModelPos = vcfModel.Pos;
                }
            }
            
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = stream.Read(buffer, total, count - total);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        public static IEnumerable<SnpModelSlim> ReadSnps(Stream inputStream, bool disposeWhenDone = true)
        {
            byte[] headBufer = new byte[4];
            byte[] binBuffer = null;
            while (true)
            {
                // A short read ends the sequence quietly, so a truncated final block is dropped
                // and no error is raised.
                if (ReadFully(inputStream, headBufer, 4) < 4) break;

                ushort blockStart = BitConverter.ToUInt16(headBufer, 0);
                ushort nSnpsInBin = BitConverter.ToUInt16(headBufer, 2);

                int requiredLength = nSnpsInBin * 3;
                // The buffer is reused and only grows, since each block needs 3 bytes per SNP.
                if (binBuffer == null || requiredLength > binBuffer.Length) {
                    binBuffer = new byte[requiredLength];
                }
                if (ReadFully(inputStream, binBuffer, requiredLength) < requiredLength) break;
                
                int lastpos = blockStart * Snps.SNP_BIN_SIZE;
                for (int i = 0, j = 0; i < nSnpsInBin; i++)
                {
                    byte nucl = binBuffer[j++];
                    // Read back as unsigned, so deltas up to 63999 come back correctly even though
                    // they were written through a short.
                    int pos = BitConverter.ToUInt16(binBuffer, j) + lastpos;
                    SnpModelSlim snp = new SnpModelSlim(pos, nucl);
                    lastpos = pos;
                    j += 2;
                    yield return snp;
                }
            }
            if (disposeWhenDone)
            {
                inputStream.Dispose();
            }
        }

        /// <summary>
        /// Takes the first SNP of every SNP_SAMPLING_MILESTONE positions as a sample.
        /// Returns null if there are not enough SNPs to sample.
        /// </summary>
        /// <param name="snps"></param>
        /// <param name="sampleCount"></param>
        /// <returns></returns>
        public static IList<SnpModelSlim> SampleSnps(IList<SnpModelSlim> snps, int sampleCount = SNP_SAMPLING_COUNT)
        {
            // Integer division: with the default 10000, sampling begins only at 20000 SNPs or
            // more; 19999 SNPs gives 1 and returns null.
            if ((snps.Count / sampleCount) <= 1) return null;
            List<SnpModelSlim> sample = new List<SnpModelSlim>(sampleCount + 1);
            int lastMilestone = -1;
            foreach (var snp in snps)
            {
                // A milestone is a 1000-position window; a SNP at 5432 falls in milestone 5, and
                // only the first SNP met in each window is kept.
                int currentMilestone = snp.Pos / SNP_SAMPLING_MILESTONE;
                if (currentMilestone != lastMilestone)
                {
                    lastMilestone = currentMilestone;
                    sample.Add(snp);
                }
            }
            return sample;
        }

        /// <summary>
        /// Takes the first SNP of every SNP_SAMPLING_MILESTONE positions as a sample.
        /// Returns null if there are not enough SNPs to sample.
        /// </summary>
        /// <param name="snps"></param>
        /// <param name="exactSnpCount"></param>
        /// <param name="sampleCount"></param>
        /// <returns></returns>
        public static IList<SnpModelSlim> SampleSnpsEnumerable(IEnumerable<SnpModelSlim> snps, int exactSnpCount, int sampleCount = SNP_SAMPLING_COUNT)
        {
            // The count is passed in so the enumerable is walked only once; it must match what the
            // enumerable yields, or the threshold decision will be wrong.
            if ((exactSnpCount / sampleCount) <= 1) return null;
            List<SnpModelSlim> sample = new List<SnpModelSlim>(sampleCount + 1);
            int lastMilestone = -1;
            foreach (var snp in snps)
            {
                int currentMilestone = snp.Pos / SNP_SAMPLING_MILESTONE;
                if (currentMilestone != lastMilestone)
                {
                    lastMilestone = currentMilestone;
                    sample.Add(snp);
                }
            }
            return sample;
        }

        public static IEnumerable<SnpModelSlim> ExtractSnps(VcfLine vcfLine)
        {
            // Entries with no first variant become default values in the sequence, so callers see
            // defaults for them instead of having them dropped.
            return vcfLine.SnpArray.Select(snp => 
                snp.Var1 != null
                    ? new SnpModelSlim(
                        vcfLine.Pos,
                        (char) snp.Var1[0],
                        snp.Var2 != null ? (char?) snp.Var2[0] : default(char?),
                        snp.IsRef
                    )
                    : default(SnpModelSlim)
            );
        }

        #region Read/Write Coverage Dense

        /// <summary>
        /// Coverage consists of a byte with the logarithm of the number of reads in the position
        /// 
        /// A position is only written at the start of a chunk; the following logarithms belong to
        /// the consecutive positions and are written as the difference to the previous logarithm.
        /// 
        /// We use marker END_OF_CHUNK (a byte with the value -128) to signal the end of a chunk. 
        /// 
        /// A chunk is the number of consecutive logarithms that come after one inicial position.
        /// 
        /// This has been a good strategy to minimize the file size, since the coverage usually has 
        /// intervals with no reads 
        /// </summary>
        /// <param name="outputStream">the stream to write into</param>
        /// <param name="rows">an enumerable of coverage rows</param>
        public static void WriteCoverageDense(Stream outputStream, IList<CoverageRow> rows)
        {
            // cbyte holds the start of the 64000-position window that holds the first row; every
            // position written is an offset from that start.
            int cbyte = -1;
            int lastbyte = -1;
            int lastpos = 0;
            int lastcov = -1;
            foreach (var row in rows)
            {
                var pos = row.Pos;
                var cov = row.CovLog;
                if (lastbyte == -1)
                {
                    cbyte = (pos / Snps.COVERAGE_BIN_SIZE) * Snps.COVERAGE_BIN_SIZE;
                    lastbyte = cbyte + Snps.COVERAGE_BIN_SIZE;
                    outputStream.Write(BitConverter.GetBytes((short)(pos - cbyte)), 0, 2);
                    outputStream.WriteByte(cov);
                }
                else 
                {
                    // Rows at or beyond the end of the first row's window end the write at once,
                    // with no closing END_OF_CHUNK.
                    if (pos >= lastbyte) 
                    {
                        return;
                    }
                    // A gap of more than one position closes the chunk and opens a new one with
                    // its own 2-byte offset and absolute logarithm.
                    if (pos > (lastpos + 1))
                    {
                        outputStream.WriteByte(END_OF_CHUNK);
                        outputStream.Write(BitConverter.GetBytes((short)(pos - cbyte)), 0, 2);
                        outputStream.WriteByte(cov);
                    }
                    else
                    {
                        // Deltas wrap modulo 256; the reader adds them as signed bytes, so 10
                        // after 12 is written as 254 and read back as -2.
                        if (lastcov != -1)
                        {
                            // write the difference to the previous logarithm
                            outputStream.WriteByte((byte)(cov - lastcov));
                        }
                        else
                        {
                            outputStream.WriteByte(cov);
                        }
                    }
                }
                lastcov = cov;
                lastpos = pos;
            }
            outputStream.WriteByte(END_OF_CHUNK);
        }

        /// <summary>
        /// Reads coverage from a byte stream in a dense format
        /// 
        /// For more information about the format see WriteCoverageDense
        /// </summary>
        /// <param name="tileStartNucs"></param>
        /// <param name="inputStream"></param>
        /// <param name="disposeWhenDone"></param>
        /// <returns></returns>
        public static IEnumerable<CoverageRow> ReadCoverageDense(int tileStartNucs, Stream inputStream, bool disposeWhenDone = true)
        {
            byte[] buf = new byte[2];
            bool done = false;
            while (!done)
            {
                if (inputStream.Read(buf, 0, buf.Length) < buf.Length) break;
                // The offset is read as unsigned and added to tileStartNucs, which must be the
                // same 64000-aligned window start the writer used.
                int nuc = BitConverter.ToUInt16(buf, 0) + tileStartNucs;
                // Each chunk starts from zero, so its first byte adds onto zero and gives the
                // absolute logarithm.
                int cov = 0;
                while (true)
                {
                    var c = inputStream.ReadByte();
                    // End of stream inside a chunk ends the whole read; rows already yielded are
                    // kept.
                    if (c < 0)
                    {
                        done = true;
                        break;
                    }
                    else 
                    {
                        if (c == END_OF_CHUNK)
                        {
                            break;
                        } 
                        else 
                        {
                            cov = (byte)((sbyte)c + cov);
                            yield return new CoverageRow(nuc, (byte)cov);
                            nuc++;
                        }
                    }
                }
            }
            if (disposeWhenDone)
            {
                inputStream.Dispose();
            }
        }

        #endregion

        #region Read/Write Coverage Sparse

        /// <summary>
        /// Writes a list of coverage rows in the space-efficient sparse format.
        /// 
        /// The sparse format relies on the fact that, in coverage data, consecutive positions are similar, so the delta difference
        /// between them is an small number.
        /// 
        /// We use a marker FULL_MARKER to introduce a full position and logarithm, written for the first row and whenever 
        /// the distance to the previous position does not fit in two bytes.
        /// 
        /// Implementation details:
        ///  - A full entry is the marker (2 bytes), the position (4 bytes) and the logarithm (1 byte).
        ///  - Any other entry is the position delta (2 bytes) and the logarithm delta (1 byte).
        /// </summary>
        /// <param name="outputStream"></param>
        /// <param name="rows"></param>
        public static void WriteCoverageSparse(Stream outputStream, IList<CoverageRow> rows)
        {
            int lastpos = -1;
            byte lastcov = 0;
            int byteDelta = 0;

            foreach (var row in rows)
            {
                var pos = row.Pos;
                var cov = row.CovLog;
                bool isFull = false;
                if (lastpos == -1)
                {
                    isFull = true;
                }
                else
                {
                    byteDelta = pos - lastpos;
                    // Only forward gaps over 32767 fall back to a full entry; a backward step is
                    // written as a negative delta.
                    if (byteDelta > Int16.MaxValue)
                    {
                        isFull = true;
                    }
                }

                if (isFull)
                {
                    outputStream.Write(FULL_MARKER_BYTES, 0, FULL_MARKER_BYTES.Length);
                    // Full entries hold the absolute position, so a sparse tile's positions do not
                    // depend on tileStartNucs.
                    outputStream.Write(BitConverter.GetBytes(pos), 0, 4);
                    outputStream.WriteByte(cov);
                }
                else
                {
                    outputStream.Write(BitConverter.GetBytes((short) byteDelta), 0, 2);
                    // Wraps modulo 256 and is read back as a signed byte, so any change between 0
                    // and 255 survives the round trip.
                    outputStream.WriteByte((byte) (cov - lastcov));
                }

                lastcov = cov;
                lastpos = pos;
            }
        }

        /// <summary>
        /// Encodes a number of reads as a logarithm:
        /// 
        /// cov = Round(Log(reads, LOG_BASE)), with 0 and 1 read kept as they are
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte EncodeReadCount(int count)
        {
            if (count == 0) return 0;
            if (count == 1) return 1;
            // With base 1.2, 100 reads gives log 25.26, so it is stored as 25; the cast to byte
            // wraps for very large counts, starting near 1.2^255.5.
            return (byte)Math.Round(Math.Log(count, LOG_BASE), 0);
        }

        /// <summary>
        /// Extracts the coverage row from a VCF line, that actually is just a logarithm representig the number of reads
        /// at that position.
        /// 
        /// For more information about the logarithm see EncodeReadCount
        /// </summary>
        /// <param name="vcfLine"></param>
        /// <returns></returns>
        public static IEnumerable<CoverageRow> ExtractCoverage(VcfLine vcfLine)
        {
            // A coverage of -1 means the value is absent and gives a default row in the sequence.
            return vcfLine.SnpArray.Select(snp => 
                snp.Coverage != -1 
                ? new CoverageRow(vcfLine.Pos, EncodeReadCount(snp.Coverage)) 
                : default(CoverageRow)
            );
        }

        /// <summary>
        /// Reads coverage from a byte stream in a sparse format
        /// 
        /// For more information about the format see WriteCoverageSparse
        /// </summary>
        /// <param name="tileStartNucs"></param>
        /// <param name="inputStream"></param>
        /// <param name="disposeWhenDone"></param>
        /// <returns></returns>
        public static IEnumerable<CoverageRow> ReadCoverageSparse(int tileStartNucs, Stream inputStream, bool disposeWhenDone = true)
        {
            byte[] buf = new byte[4];
            int lastPos = default(int);
            byte lastCov = default(byte);

            while (true)
            {
                if (inputStream.Read(buf, 0, 2) < 2) break;

                // A delta of exactly -1 has the same two bytes as the marker, so a backward step
                // of one position is read as a full entry.
                if (buf[0] == FULL_MARKER_BYTES[0] && buf[1] == FULL_MARKER_BYTES[1])
                {
                    if (inputStream.Read(buf, 0, 4) < 4) break;
                    lastPos = BitConverter.ToInt32(buf, 0);
                    // A truncated full entry gives a ReadByte result of -1, which becomes 255
                    // after the cast.
                    lastCov = (byte) inputStream.ReadByte();
                }
                else
                {
                    lastPos += BitConverter.ToInt16(buf, 0);
                    // Signed add with byte wrap-around, undoing the modulo-256 delta written by
                    // WriteCoverageSparse.
                    lastCov += (byte)((sbyte) inputStream.ReadByte());
                }

                yield return new CoverageRow(lastPos, lastCov);
            }
            if (disposeWhenDone)
            {
                inputStream.Dispose();
            }
        }

        #endregion

        public static void WriteCoverageTileHeader(Stream stream, CoverageTileSlim tile)
        {
            // The field order here (count, sum, max) must match the offsets 0, 4 and 8 in
            // ReadCoverateTileHeader.
            stream.WriteBuffer(BitConverter.GetBytes(tile.Count));
            stream.WriteBuffer(BitConverter.GetBytes(tile.Sum));
            stream.WriteByte(tile.Max);
        }

        public static CoverageTileSlim ReadCoverateTileHeader(byte[] bytes, int offset)
        {
            return new CoverageTileSlim(
                BitConverter.ToInt32(bytes, offset),
                BitConverter.ToInt32(bytes, offset + 4),
                bytes[offset + 8]
            );
        }

        public static CoverageTileSlim ComputeStatistics(CoverageTileSlim tile)
        {
            var coverage = tile.Coverage;
            if (coverage == null) return tile;

            tile.Count = coverage.Count;

            int sum = 0;
            byte max = 0;

            for (int i=0; i < coverage.Count; i++)
            {
                byte cov = coverage[i].CovLog;
                // Rows with a zero logarithm add nothing but are still counted in Count.
                if (cov > 0)
                {
                    if (cov > max) max = cov;
                    // Sums logarithms, not read counts; the sum is an int, so it can overflow only
                    // with more than about 8 million rows at 255.
                    sum += cov;
                }
            }

            tile.Max = max;
            tile.Sum = sum;

            return tile;
        }

    }

}
