/*
 * Converts coverage data between raw row lists and compact encoded tiles for the shared block-list
 * tiling in the base class, with tiles sized by SnpDao.BINSIZE. Compress hands the raw block to an
 * in-memory coverage processor and takes the encoded block it produces. Decompress decodes the
 * stored bytes into a position-to-byte map and rebuilds the rows from it. The two other types are
 * the raw and compressed block shapes these methods pass back and forth.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Tiles;
using Qualara.Db;

namespace NorveRel.Snp {
    public class CoverageTileBuilder : BlockListBuilder<CoverageRow, CoverageBlock, CompressedCoverageBlock> {
        public CoverageTileBuilder()
            : base(SnpDao.BINSIZE) {
        }

        protected override CompressedCoverageBlock Compress(string mapName, int tileStartNucs, CoverageBlock rawBlock) {
            // The raw block is itself the row iterator the processor reads. It is given
            // NumId.INVALID_ID because the result stays in memory and is not tied to a stored
            // pair.
            var proc = new InMemoryCoverageProcessor(rawBlock, NumId.INVALID_ID);
            proc.Encode();
            return proc.Result;
        }

        protected override CoverageBlock Decompress(string mapName, int tileStartNucs, CompressedCoverageBlock compressedBlock) {
            var buf = new Dictionary<int, byte>();
            // Decoding fills buf with one entry per position inside the interval that starts at
            // BinStart and spans TileSizeNucs.
            SnpDao.DecodeCoverageBin(compressedBlock.Bytes, buf, compressedBlock.BinStart, new Qualara.Common.Interval(compressedBlock.BinStart, TileSizeNucs), true);

            // Rows follow the dictionary's enumeration order. Each keeps the decoded byte as its
            // CovLog.
            var items = new List<CoverageRow>(from kvp in buf
                                              select new CoverageRow() {
                                                  Pos = kvp.Key,
                                                  CovLog = kvp.Value
                                              });
            var block = new CoverageBlock(items);
            return block;
        }

        protected override bool DataEquals(CoverageRow a, CoverageRow b) {
            // No two coverage rows are ever reported equal, so any base-class check that uses this
            // treats every pair of rows as different.
            return false;
        }
    }

    public class CoverageBlock : NorveRel.Tiles.ListBlock<CoverageRow>, ICoverageRowIterator {
        public CoverageBlock() {
        }

        public CoverageBlock(IList<CoverageRow> items)
            : base(items) {
        }

        /// <summary>
        /// Returns the stored list itself, so the block can feed a coverage processor with no copy.
        /// </summary>
        public IEnumerable<CoverageRow> ReadRows() {
            return Items;
        }

        public byte Format { get; private set; }
    }

    /// <summary>
    /// Holds the encoded bytes for one coverage bin, with the bin start, pair id, sum and max that
    /// the processor reports alongside them.
    /// </summary>
    public class CompressedCoverageBlock {
        public int BinStart;
        public int Sum;
        public int Max;
        public long PairId;
        public byte[] Bytes;

        public CompressedCoverageBlock(int binStart, long pairId, int sum, int max, byte[] bytes) {
            this.BinStart = binStart;
            this.PairId = pairId;
            this.Sum = sum;
            this.Max = max;
            this.Bytes = bytes;
        }
    }
}
