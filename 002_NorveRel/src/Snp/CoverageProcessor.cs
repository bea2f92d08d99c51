/*
 * Packs a position-sorted stream of coverage rows into compressed per-bin blocks and passes each
 * block, with the bin's start, sum and maximum, to a subclass for storage. Encode pulls rows from
 * the iterator and opens a bin at the first row. It saves the current bin and opens a new one
 * whenever a row reaches the next bin's start. Inside a bin it writes chunks: a two-byte offset
 * from the bin start, then one byte per row as the difference from the previous value. Byte 128
 * ends a chunk at a gap and also ends the bin. The private stream and counters are shared state
 * that InitBin, InitChunk, WriteCoverage and SaveBin update in this order during one Encode run.
 */
using System;
using System.IO;
using Qualara;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Snp
{
    /// <summary>
    /// One coverage sample: a position and a one-byte value taken from the CovLog property.
    /// </summary>
    public class CoverageRow : Tiles.INucData
    {
        #region Properties

        public int Pos { get; set; }
        public byte CovLog { get; set; }

        #endregion
    }

    public abstract class AbstractCoverageProcessor
    {
            #region Properties

        private readonly NumId pairId;
        protected readonly ICoverageRowIterator rowProvider;

        #endregion

        #region Variables

        private MemoryStream inStream;
        private int binStart;
        private int sum;
        private int max;
        private int lastpos;
        private int lastCov;
        private int nextBinStart;

        #endregion

        #region Constructor

        protected internal AbstractCoverageProcessor(ICoverageRowIterator provider, NumId pairId)
        {
            rowProvider = provider;
            this.pairId = pairId;
        }

        #endregion

        #region Variable Maintenance

        /// <summary>
        /// Starts a fresh buffer for the bin that holds pos and resets the bin's running sum and
        /// maximum; nextBinStart is what Encode compares each later row against.
        /// </summary>
        private void InitBin(int pos)
        {
            if (inStream != null)
                inStream.Dispose();
            inStream = new MemoryStream();
            binStart = SnpDao.GetBinCoordinate(pos);
            nextBinStart = binStart + SnpDao.BINSIZE;
            sum = 0;
            max = 0;
        }

        private void InitChunk(int pos)
        {
            // Chunk header: the offset of pos from the bin start, cast to short and written as two
            // bytes in BitConverter's machine byte order.
            inStream.Write(BitConverter.GetBytes((short)(pos - binStart)), 0, 2);
            lastpos = pos;
            // With lastCov at -1, the next WriteCoverage writes the raw value rather than a
            // difference.
            lastCov = -1;
        }

        #endregion

        public void Encode()
        {
            nextBinStart = -1;

            foreach (var row in rowProvider.ReadRows())
            {
                int pos = row.Pos;
                byte cov = row.CovLog;

                // The -1 set above marks that no bin is open yet, so only the first row takes this
                // path.
                if (nextBinStart == -1)
                {
                    InitBin(pos); 
                    InitChunk(pos);
                }

                // The crossing row opens the new bin; it is written and counted there only.
                if (pos >= nextBinStart)
                {
                    SaveBin();
                    InitBin(pos);
                    InitChunk(pos);
                }

                // Sum and maximum cover every row written into this bin, including the row that
                // opened it.
                if (cov > max) max = cov;
                sum += cov;

                // Example: lastpos 100 and pos 103 writes marker 128, a new header for 103 and
                // then the raw value. pos 101, or any pos not above lastpos + 1, continues the
                // current chunk with a difference.
                if (pos > lastpos + 1) //// Gap > 1 source bp
                {
                    // 1. Marca o buraco na source
                    inStream.WriteByte(128);
                    InitChunk(pos);
                    // 2. Escreve este snp
                    WriteCoverage(cov);
                } else
                    WriteCoverage(cov);
                

                lastpos = pos;
            }

            // Saves the last bin, which no crossing row closes.
            SaveBin();

            inStream.Dispose();
            
        }

        private void WriteCoverage(byte cov)
        {
            // The difference wraps modulo 256; for example, lastCov 10 and cov 7 is written as
            // 253.
            if (lastCov != -1) inStream.WriteByte((byte)(cov - lastCov));
            else inStream.WriteByte(cov);
            lastCov = cov;
        }

        protected void SaveBin()
        {
            // Terminates the bin's byte sequence before the whole buffer is compressed.
            inStream.WriteByte(128);
            var bytes = QualaraUtil.Compress(inStream.ToArray());
            SaveBinBytes(pairId, binStart, sum, max, bytes);
        }

        protected abstract void SaveBinBytes(NumId pairId, int binStart, int sum, int max, byte[] outBytes);
    }

    internal class DbCoverageProcessor : AbstractCoverageProcessor
    {
        #region Properties

        private readonly QualaraDb db;

        #endregion

        #region Constructor

        public DbCoverageProcessor(QualaraDb dbTo, 
            ICoverageRowIterator provider, NumId pairId) : base (provider, pairId)
        {
            db = dbTo;
        }

        #endregion

        /// <summary>
        /// Each bin is inserted and committed in its own transaction; the stored pos is binStart +
        /// 1, not the zero-based value passed in.
        /// </summary>
        protected override void SaveBinBytes(NumId pairId, int binStart, int sum, int max, byte[] outBytes)
        {
            db.BeginTransaction();
            QualaraDbHelper.DmlB(db, @"insert into coverage_bin(lib_genome_pair_id,pos,block,sum_value,max_value) 
               values(:pairId,:binStart,:block,:sumValue,:maxValue)",
              "pairId", pairId, "block", outBytes, "binStart", binStart + 1, "sumValue", sum, "maxValue", max);
            db.Commit();
        }
    }
}
